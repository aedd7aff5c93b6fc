/*
 * Solves A x = y with one GMRES cycle and no restarts. It builds an orthonormal Krylov basis with
 * Arnoldi and modified Gram-Schmidt. Givens rotations reduce the Hessenberg matrix to triangular
 * form column by column. It stops after k columns or once the rotated residual reaches tol. Solve
 * always starts from the zero vector and ignores the residual that SolveByGMRES returns.
 */
using TalriTia.Maths.Algebra;
using System;

namespace TalriTia.Maths.Solvers
{
    /// <summary>
    /// GMRES solver (see Saad, Schultz page 857)
    /// </summary>
    public class GMRESSolver : LinearSystemSolver
    {
        /// <summary>
        /// Solve  Ax = y
        /// </summary>
        /// <param name="A">Input square matrix</param>
        /// <param name="y">Input vector</param>
        /// <param name="x">Input x-guess and output solution</param>
        /// <param name="tol">Input tolerance for convergence</param>
        /// <param name="k">Input max iterations</param>
        /// <returns></returns>
        private double tol;
        private int k;

        public GMRESSolver(double tol_, int k_)
        {
            tol = tol_;
            k = k_;
        }

        public void Solve(double[][] A, double[] y, out double[] x)
        {
            x = new double[A[0].Length];
            SolveByGMRES(ref x, A, y, tol, k);
        }

        private
        double SolveByGMRES(ref double[] x, double[][] A, double[] y, double tol, int k)
        {
            int n = A.Length;
            // H is stored flat as an m x m matrix with m = k + 1; entry (i, j) sits at i * m + j.
            int m = k + 1;
            double[] H, s, c, xi;
            double[] vector6 = new double[n];
            double[] vector1 = new double[n];
            double alpha, beta, etaK;
            int i, j;
            // 1
            VectorAlgebra.Mult(A, x, ref vector1);
            VectorAlgebra.Diff(y, vector1, out vector6);
            beta = VectorAlgebra.Norm(vector6);
            if (beta <= tol)
            {
                return beta;
            }
            H = new double[m * m];
            double[][] V = new double[m][];
            VectorAlgebra.Mult(1.0 / beta, vector6, out V[0]);
            s = new double[m];
            c = new double[m];
            xi = new double[m];
            s[0] = beta;
            // M
            for (j = 0; j < k; j++)
            {
                // 2
                VectorAlgebra.Mult(A, V[j], ref vector1);
                alpha = VectorAlgebra.Norm(vector1);
                for (i = 0; i <= j; i++)
                {
                    H[i * (m) + j] = VectorAlgebra.InnerProduct(V[i], vector1);
                    VectorAlgebra.AffineSum(vector1, V[i], -H[i * (m) + j], out vector1);
                }
                H[(j + 1) * (m) + j] = VectorAlgebra.Norm(vector1);
                double tmp;
                // When 0.001 * H(j+1, j), added to alpha and then subtracted back, falls below
                // tol, a second Gram-Schmidt pass adds its corrections to the column.
                if (Math.Abs((0.001 * H[(j + 1) * (m) + j]) + alpha - alpha) < tol)
                {
                    for (i = 0; i <= j; i++)
                    {
                        tmp = VectorAlgebra.InnerProduct(V[i], vector1);
                        H[i * (m) + j] += tmp;
                        VectorAlgebra.AffineSum(vector1, V[i], -tmp, out vector1);
                    }
                    H[(j + 1) * (m) + j] = VectorAlgebra.Norm(vector1);
                }
                // Earlier rotations are applied to the new column in order, each mixing rows i and
                // i+1 with weights xi and c.
                for (i = 0; i <= j - 1; i++)
                {
                    double temp = H[i * (m) + j];
                    double temp2 = H[(i + 1) * (m) + j];
                    H[i * (m) + j] = temp * xi[i + 1] + temp2 * c[i + 1];
                    H[(i + 1) * (m) + j] = temp * c[i + 1] - temp2 * xi[i + 1];
                }
                double v1 = H[j * (m) + j];
                double v2 = H[(j + 1) * (m) + j];
                etaK = Math.Sqrt(Math.Pow(v1, 2) + Math.Pow(v2, 2));
                c[j + 1] = v2 / etaK;
                xi[j + 1] = v1 / etaK;
                H[j * (m) + j] = etaK;
                // s holds the rotated beta e1, and s[j+1] is the current residual norm. s[j+1] is
                // computed from s[j] before s[j] is rotated.
                s[j + 1] = c[j + 1] * s[j];
                s[j] = xi[j + 1] * s[j];
                if (s[j + 1] > tol)
                {
                    VectorAlgebra.Mult(1.0 / H[(j + 1) * (m) + j], vector1, out V[j + 1]);
                }
                else
                {
                    // This j++ together with the j-- after the loop leaves j as the last column
                    // used, whether the loop breaks or runs all k steps.
                    j++;
                    break;
                }
            }
            j--;
            etaK = s[j + 1];
            var y2 = new double[(m)];
            // Back substitution on the triangular H gives y2, the weights of the basis vectors
            // added to x.
            for (i = j; i >= 0; i--)
            {
                double sum = 0.0;
                for (int ij = i + 1; ij <= j; ij++)
                {
                    sum += H[i * (m) + ij] * y2[ij];
                }
                y2[i] = (s[i] - sum) / H[i * (m) + i];
            }
            for (i = 0; i <= j; i++)
            {
                VectorAlgebra.AffineSum(ArrayExtension.Copy(x), V[i], y2[i], out x);
            }
            return etaK;
        }
    }
}
