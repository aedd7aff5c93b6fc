using System;
using System.Linq;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// LU Decompositiion.  Much is borrowed from the FTS library.
    /// </summary>
    
    public class LUDecomposition
    {
        private double[][] LU;
        private int n;
        private int[] indx;
        private double d;

        /// <summary>
        /// Constructor. Called to solve A . x = b
        /// </summary>
        /// <param name="M_">the outer index denotes the column number (j),
        /// the inner index denotes the row number (i)</param>
        public LUDecomposition(double[][] M_)
        {
            n = M_.Length;
            // Works on a copy, so the caller's matrix is left unchanged. The strict lower part
            // ends up holding L, whose unit diagonal is implied. The upper part, including the
            // diagonal, holds U.
            LU = M_.Copy();
            indx = new int[n];

            int i, imax, j, k;
            double aamax, dum;
            double[] vv = new double[n]; // Stores the implicit scaling of each row

            // d is the sign of the row permutation, flipped on each swap. Det multiplies it by U's
            // diagonal.
            d = 1.0;

            // Get the implicit scaling information
            for (i = 0; i < n; ++i)
            {
                // Implicit pivoting: each row is weighted by 1 / (its largest magnitude). Rows
                // with large entries then do not win the pivot search just because of their scale.
                // A row that is all zero throws.
                aamax = 0.0;
                for (j = 0; j < n; ++j)
                    if ((dum = Math.Abs(LU[i][j])) > aamax) aamax = dum;
                // No nonzero largest element (singular matrix)?
                if (aamax.EqualTo(0.0, 1.0e-40))
                    throw new Exception("Singular matrix in LU decomposition");
                vv[i] = 1.0 / aamax; // Store scaling
            }

            // Get the LU Decomposition
            for (j = 0; j < n; ++j)
            {

                aamax = 0.0;
                // Calculate beta
                imax = j;
                for (i = j; i < n; ++i)
                {
                    dum = vv[i] * Math.Abs(LU[i][j]);
                    if (dum > aamax)
                    {
                        aamax = dum;
                        imax = i;
                    }
                }

                if (j != imax)
                {
                    for (k = 0; k < n; ++k)
                    {
                        dum = LU[imax][k];
                        LU[imax][k] = LU[j][k];
                        LU[j][k] = dum;
                    }
                    d = -d;
                    // The scale moves with the row that was swapped down. Row j is fixed from here
                    // on, so vv[j] is never read again.
                    vv[imax] = vv[j];
                }
                // Solve replays these swaps in the same order, step by step.
                indx[j] = imax; // Store row permutation
                // A pivot treated as zero is replaced by 1e-40, so the factorisation continues
                // instead of dividing by zero. Later results and the determinant are then
                // dominated by this value.
                if (LU[j][j].EqualTo(0.0, 1.0e-40)) LU[j][j] = 1.0e-40; // if LU[j][j]==0 

                // Calculate alpha and store the LUT factors on the fly and if neccesary 
                // multiply column j with the pivot element
                for (i = j + 1; i < n; ++i)
                {
                    // The multiplier is stored in the eliminated slot, which becomes the L part.
                    dum = (LU[i][j] = LU[i][j] / LU[j][j]);
                    for (k = j + 1; k < n; ++k)
                        LU[i][k] -= dum * LU[j][k];
                }
            }
        }

        /// <summary>
        /// Solves intial problem. Exploits LU decomposition of A
        /// </summary>
        /// <param name="b">Serves as right-hand side.</param>
        /// <param name="x">x is the output, the solution</param>
        public void Solve(double[] b, out double[] x)
        {
            int i, ii = 0, ip, j;
            double sum;
            if (b.Length != n)
                throw new Exception("Invalid sizes in LU decomposition");
            x = new double[n];
            // Initial copy of right hand side b to x
            for (i = 0; i < n; ++i)
                x[i] = b[i];

            // Forward substitution with L, undoing the row swaps as it goes. ii is one past the
            // first nonzero entry of the permuted b, and 0 means none yet. Leading zeros therefore
            // skip the inner sum.
            for (i = 0; i < n; ++i)
            {
                ip = indx[i];
                sum = x[ip];
                x[ip] = x[i];
                if (ii != 0)
                    for (j = ii - 1; j < i; ++j)
                        sum -= LU[i][j] * x[j];
                else if (!sum.EqualTo(0.0, 1.0e-40))
                    ii = i + 1;
                x[i] = sum;
            }

            // Back substitution with U.
            for (i = n - 1; i >= 0; --i)
            {
                sum = x[i];
                for (j = i + 1; j < n; ++j) sum -= LU[i][j] * x[j];
                x[i] = sum / LU[i][i];
            }

        }

        /// <summary>
        /// Solves multiple right-hand sides. Exploits LU decomposition of A.
        /// </summary>
        /// <param name="b">Serves as right-hand side</param>
        /// <param name="x">x is the output, the solution</param>
        private void Solve(ref double[][] b, ref double[][] x)
        {
            // b and x may be the same array, as Inverse passes them. Column j is copied out before
            // its solution is written back, and no other column is touched.
            int i, j, m = b[0].Length;

            if (b.Length != n || x[0].Length != n || m != x[0].Length)
                throw new Exception("Invalid sizes in LU decomposition");
            double[] xx = new double[n];
            for (j = 0; j < m; ++j)
            {
                for (i = 0; i < n; ++i) xx[i] = b[i][j];
                Solve(xx.Copy(), out xx);
                for (i = 0; i < n; ++i) x[i][j] = xx[i];
            }
        }

        /// <summary>
        /// Returns inverse of a square matrix
        /// </summary>
        /// <param name="ainv">Inverse of A is returned in ainv</param>
        public void Inverse(out double[][] ainv)
        {
            // Solving against the identity columns gives the inverse column by column.
            int i, j;
            ainv = new double[n][];
            for (i = 0; i < n; ++i)
            {
                double[] row = new double[n];
                for (j = 0; j < n; ++j) row[j] = 0.0;
                row[i] = 1.0;
                ainv[i] = row;
            }
            Solve(ref ainv, ref ainv);
        }

        /// <summary>
        /// Returns determinant of A
        /// </summary>
        /// <returns>Determinant of A</returns>
        public double Det()
        {
            double dd = d;
            for (int j = 0; j < n; ++j) dd *= LU[j][j];
            return dd;
        }
    }

    /// <summary>
    /// QRDecomposition class. Contains methods to get Q and R in the decomposition 
    /// M = qr, q orthogonal and r triagonal and to solve systems of equations  of 
    /// the form  M x = b}, M resp b being matrix resp vector.
    /// </summary>    
    public class QRDecomposition
    {
        private double[][] qt;
        private double[][] r;
        private int n;
        private bool sing;
        private double eps;

        /// <summary>
        /// Class to exlpoitQRDecomposition of a matrix 
        /// </summary>
        /// <param name="M_">M_ matrix whose QR decomposition is taken</param>
        public QRDecomposition(double[][] M_)
        {
            n = M_.Length;
            // r starts as a copy of the input. During the loop its lower part holds the
            // Householder vectors. c[k] and d[k] hold each reflection's scalar and R's diagonal.
            r = M_.Copy();
            sing = false;
            eps = 1.0e-14;
            qt = new double[n][];
            double[] c = new double[n], d = new double[n];

            for (int k = 0; k < n - 1; ++k)
            {
                // The column is divided by its largest magnitude, so the sum of squares cannot
                // overflow or underflow.
                double scale = 0.0;
                for (int i = k; i < n; ++i)
                    scale = Math.Max(scale, Math.Abs(r[i][k]));
                if (scale.EqualTo(0.0, eps))
                {
                    sing = true;  //singular case
                    c[k] = d[k] = 0.0;
                }
                else              // form qr out of matrix a
                {
                    for (int i = k; i < n; ++i) r[i][k] /= scale;
                    double sum = 0.0;
                    for (int i = k; i < n; ++i)
                        sum += Math.Pow(r[i][k], 2);
                    // SIGN gives sigma the sign of r[k][k], so r[k][k] + sigma adds like signs and
                    // does not cancel.
                    double sigma = NumericalRecipes.SIGN(Math.Sqrt(sum), r[k][k]);
                    r[k][k] += sigma;
                    // c[k] is half the squared norm of the Householder vector u. The reflection is
                    // then I - u*u^T / c[k], and tau below is u . column / c[k].
                    c[k] = sigma * r[k][k];
                    // This is R's diagonal entry with the column scaling undone.
                    d[k] = -scale * sigma;
                    for (int j = k + 1; j < n; ++j)
                    {
                        sum = 0.0;
                        for (int i = k; i < n; ++i)
                            sum += r[i][k] * r[i][j];
                        double tau = sum / c[k];
                        for (int i = k; i < n; ++i)
                            r[i][j] -= tau * r[i][k];
                    }
                }
            }
            // The last column has no reflection, so its diagonal is taken as it stands.
            d[n - 1] = r[n - 1][n - 1];
            if (d[n - 1].EqualTo(0.0, eps)) sing = true;

            // form qt
            for (int i = 0; i < n; ++i)
            {
                double[] row = new double[n];
                for (int j = 0; j < n; ++j) row[j] = 0.0;
                row[i] = 1.0;
                qt[i] = row;
            }
            // Q^T is built by applying each reflection to the identity in order k = 0, 1, ....
            // Columns marked singular (c[k] zero) contribute no reflection.
            for (int k = 0; k < n - 1; ++k)
            {
                if (!c[k].EqualTo(0.0, eps))
                    for (int j = 0; j < n; ++j)
                    {
                        double sum = 0.0;
                        for (int i = k; i < n; ++i)
                            sum += r[i][k] * qt[i][j];
                        sum /= (c[k]);
                        for (int i = k; i < n; ++i)
                            qt[i][j] = qt[i][j] - sum * r[i][k];
                    }
            }
            // form r
            for (int i = 0; i < n; i++)
            {
                // Writing d onto the diagonal and zeroing below it removes the stored Householder
                // vectors and leaves R upper triangular.
                r[i][i] = d[i];
                for (int j = 0; j < i; ++j) r[i][j] = 0.0;
            }


        }

        /// <summary>
        /// Solves the inital problem. Intial matrix (M) has to be square*
        /// </summary>
        /// <param name="b">Right-hand side.</param>
        /// <param name="x">x is the output, the solution</param>
        public void Solve(double[] b, out double[] x)
        {
            // x = R^-1 * Q^T * b. The singular check in RSolve runs only after the multiplication.
            QtMult(b, out x);
            RSolve(x.Copy(), out x);
        }

        private void QtMult(double[] b, out double[] x)
        {
            x = new double[n];
            for (int i = 0; i < n; ++i)
            {
                double sum = 0.0;
                for (int j = 0; j < n; ++j)
                    sum += qt[i][j] * b[j];
                x[i] = sum;
            }
        }

        private void RSolve(double[] b, out double[] x)
        {
            if (sing) throw new Exception("Attempting solve in a singular QR");
            x = new double[n];
            for (int i = n - 1; i >= 0; --i)
            {
                double sum = b[i];
                for (int j = i + 1; j < n; ++j)
                    sum -= r[i][j] * x[j];
                x[i] = sum / r[i][i];
            }
        }

        /// <summary>
        /// Updates a QR decomposition 
        /// </summary>
        /// <param name="u"></param>
        /// <param name="v"></param>
        private void Update(double[] u, double[] v)
        {
            int k, i;
            double[] uu = u.Copy();
            for (k = n - 1; k >= 0; --k) if (!uu[k].EqualTo(0.0, eps)) break;
            if (k < 0) k = 0;
            for (i = k - 1; i >= 0; --i)
            {
                Rotate(i, uu[i], -uu[i + 1]);
                if (uu[i].EqualTo(0.0, eps))
                    uu[i] = Math.Abs(uu[i + 1]);
                else if (Math.Abs(uu[i]) > Math.Abs(uu[i + 1]))
                {
                    uu[i] = Math.Abs(uu[i]) * Math.Sqrt(1 + Math.Pow(uu[i + 1] / uu[i], 2.0));
                }
                else
                {
                    uu[i] = Math.Abs(uu[i + 1]) * Math.Sqrt(1 + Math.Pow(uu[i] / uu[i + 1], 2.0));
                }
            }
            for (i = 0; i < n; ++i)
                r[0][i] += uu[0] * v[i];
            for (i = 0; i < k; ++i)
                Rotate(i, r[i][i], -r[i + 1][i]);
            for (i = 0; i < n; ++i)
                if (r[i][i].EqualTo(0.0, eps)) sing = true;
        }

        /// <summary>
        /// The branch divides the smaller magnitude by the larger, so 1 + fact^2 stays within [1,
        /// 2] and the square root cannot overflow.
        /// </summary>
        private void Rotate(int i, double a, double b)
        {
            int j;
            double c, fact, s, w, y;
            if (a.EqualTo(0.0, eps))
            {
                c = 0.0;
                s = (b >= 0.0 ? 1.0 : -1.0);
            }
            else if (Math.Abs(a) > Math.Abs(b))
            {
                fact = b / a;
                c = NumericalRecipes.SIGN(1.0 / Math.Sqrt(1 + fact * fact), a);
                s = fact * c;
            }
            else
            {
                fact = a / b;
                s = NumericalRecipes.SIGN(1.0 / Math.Sqrt(1.0 + fact * fact), b);
                c = fact * s;
            }
            for (j = i; j < n; ++j)
            {
                y = qt[i][j];

                w = qt[i + 1][j];

                qt[i][j] = c * y - s * w;
                qt[i + 1][j] = s * y + c * w;
            }
        }
    }
}
