/*
 * Solves tridiagonal systems with one forward elimination sweep and one back substitution sweep,
 * without pivoting. The matrix overload first strips A into a (below the diagonal), b (the
 * diagonal) and c (above the diagonal), then calls the array overload.
 */
using System;

namespace TalriTia.Maths.Solvers
{
    #region TriDiagonal Solver

    // fast exact solver for tri-diagonal systems
    //
    // NRiC 2.4
    public class TriDiagonal : LinearSystemSolver
    {
        public void Solve(double[][] A, double[] y, out double[] x)
        {
            double[] a, b, c;
            StripMatrix(A, out a, out b, out c);

            Solve(a, b, c, y, out x);
        }

        public void Solve(double[] a, double[] b, double[] c,
                          double[] y, out double[] x)
        {

            double bet;
            int n = a.Length;
            // y must have at least n entries. a[0] and c[n-1] are never read.
            if (b.Length != n || c.Length != n)
            {
                throw new System.Exception("Inconsistent sizes in " +
                                          "tri-diagonal solver");
            }
            double[] gam = new double[n];
            for (int i = 0; i < n; i++) gam[i] = 1;

            x = new double[n];
            bet = b[0];
            // Any pivot within 1.0e-13 of zero stops the solve, because no row exchange is done.
            if (DoubleExtension.EqualTo(bet, 0.0, 1.0e-13))
            {
                throw new System.Exception("Error 1 in tri-diagonal solver");
            }
            // forward pass
            x[0] = y[0] / bet;
            for (int i = 1; i < n; i++)
            {
                gam[i] = c[i - 1] / bet;
                bet = b[i] - a[i] * gam[i];
                if (DoubleExtension.EqualTo(bet, 0.0, 1.0e-13))
                {
                    throw new System.Exception("Error 2 in tri-diagonal solver");
                }
                // Example: rows [2,1,0], [1,2,1], [0,1,2] with y = [4,8,8] give forward values 2,
                // 4 and 3 with gam 0.5 and 2/3. The backward pass then yields x = [1, 2, 3].
                x[i] = (y[i] - a[i] * x[i - 1]) / bet;
            }
            // backward pass
            for (int i = n - 2; i >= 0; i--)
            {
                x[i] -= gam[i + 1] * x[i + 1];
            }
        }

        // usage:
        // for every row i>0  we only keep A[i][i-1], A[i][i], and A[i][i+1]
        // A1[i,1] = A[i][i-1]
        // A1[i,2] = A[i][i]
        // A1[i,3] = A[i][i+1]
        private void StripMatrix(double[][] A,
                                 out double[] a, out double[] b, out double[] c)
        {
            int n = A.Length;
            int m = A[0].Length;
            // Only entries on and next to the diagonal are read and the rest of A is ignored.
            // Matrices with fewer than 3 columns are rejected.
            if (m < 3)
            {
                throw new System.Exception("Input matrix size lower than 3 " +
                                          "in tri-diagonal solver");
            }
            if (m != n)
            {
                throw new System.Exception("Input matrix is not square " +
                                          "in tri-diagonal solver");
            }

            a = new double[n];
            b = new double[n];
            c = new double[n];
            for (int i = 0; i < n; i++)
            {
                if (i == 0)
                {
                    a[i] = 0.0;
                    b[i] = A[0][0];
                    c[i] = A[0][1];
                }
                else if (i < n - 1)
                {
                    a[i] = A[i][i - 1];
                    b[i] = A[i][i];
                    c[i] = A[i][i + 1];
                }
                else
                {
                    a[i] = A[i][i - 1];
                    b[i] = A[i][i];
                    c[i] = 0.0;
                }
            }
        }
    }

    #endregion
}
