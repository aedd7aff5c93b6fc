/*
 * Computes a singular value decomposition a = u·diag(w)·vᵀ of an m by n matrix inside the
 * constructor. Decompose turns a copy of the input into u, w and v through Householder
 * bidiagonalisation followed by implicit shifted QR sweeps. Reorder then sorts the singular values
 * into descending order and moves their columns with them. Solve, Rank and Nullity each overwrite
 * the shared threshold field tsh, so the last of them called decides its value, and Range and
 * NullSpace rely on Rank and Nullity setting tsh just before they read it.
 */
using System;
using System.Linq;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// SVDecomposition class. Contains methods to get Singular Values of the decomposition
    /// M = [u][sigma][v]t, u and v orthogonal and w is positive or zero on diagonal and zero
    /// off-diagonal. Also contains methods to solve systems of equations  of the form  M x = b}, 
    /// M resp b beingmatrix resp vector.
    /// </summary>
    public class SVDecomposition
    {
        /// <summary>
        /// m is the row count and n the column count of the input; n is read from the first row
        /// only.
        /// </summary>
        int m, n;
        /// <summary>
        /// u starts as the copy of the input and is overwritten in place with the left singular
        /// vectors (m by n); v is n by n and receives the right singular vectors.
        /// </summary>
        double[][] u, v;
        /// <summary>
        /// After Reorder the n singular values are in descending order, and the convergence step in
        /// Decompose makes none of them negative.
        /// </summary>
        double[] w;
        /// <summary>
        /// eps is the relative tolerance for negligible values; tsh is the cut at or below which a
        /// singular value counts as zero.
        /// </summary>
        double eps, tsh;


        /// <summary>
        /// Class to exlpoit singular value decomposition of a matrix 
        /// </summary>
        /// <param name="a_">a_ matrix whose singular value decomposition is taken</param>
        public SVDecomposition(double[][] a_)  // class member constructor
        {
            // Decompose needs u, v, w and eps in place first. Reorder must run before tsh is set,
            // because the threshold uses w[0], which is the largest value only after sorting; for
            // m = n = 3 and w[0] = 2 it gives 0.5·√7·2·1e-15 ≈ 2.6e-15.
            u = a_.Copy();
            m = u.Length;
            n = u[0].Length;
            this.eps = 1.0e-15;
            v = new double[n][];
            v = v.SetSize(n);
            w = new double[n];
            this.Decompose();
            this.Reorder();
            this.tsh = 0.5 * Math.Sqrt(m + n + 1) * w[0] * eps;
        }

        /// <summary>
        /// Solves system of equations
        /// </summary>
        /// <param name="b">b is Right-hand side and serves as input. Output x is the solution</param>
        /// <param name="thresh">thresh is not neccesary default value is set to -1.0</param>  
        public void Solve(double[] b, out double[] x, double thresh = -1.0)
        {
            x = new double[n];
            if (b.Length != m)
                throw new Exception("Invalid size in SVD");

            int j, jj;
            double s;
            double[] tmp = new double[n];
            // A negative thresh selects the default, which is relative to the largest singular
            // value; the chosen value is stored in the shared field.
            tsh = thresh >= 0.0 ? thresh : 0.5 * Math.Sqrt(m + n + 1) * w[0] * eps;

            // Forms tmp = diag(1/w)·uᵀ·b, but sets a component to zero wherever w[j] is at or
            // below tsh instead of dividing by a tiny value; for a singular or non-square system
            // this yields the least-squares solution of smallest norm rather than an exception.
            for (j = 0; j < n; ++j)
            {
                s = 0.0;
                if (w[j] > tsh)
                {
                    for (jj = 0; jj < m; ++jj) s += u[jj][j] * b[jj];
                    s /= w[j];
                }
                tmp[j] = s;
            }
            // Maps back from the singular basis: x = v·tmp.
            for (j = 0; j < n; ++j)
            {
                s = 0.0;
                for (jj = 0; jj < n; ++jj) s += v[j][jj] * tmp[jj];
                x[j] = s;
            }
        }

        /// <summary>
        /// Here the local m is the number of right-hand-side columns and shadows the field, which
        /// is written as this.m. Each column of b is copied into bb, solved with the vector Solve
        /// and written into the matching column of x.
        /// </summary>
        private void Solve(double[][] b, ref double[][] x, double thresh = -1.0)
        {
            int i, j, m = b[0].Length;
            if (b.Length != this.m || x.Length != n || x[0].Length != m)
                throw new Exception("Invalid size in SVD");
            double[] xx = new double[n], bb = new double[this.m];
            for (j = 0; j < m; ++j)
            {
                for (i = 0; i < this.m; ++i)
                    bb[i] = b[i][j];
                Solve(bb, out xx, thresh);
                for (i = 0; i < n; ++i) x[i][j] = xx[i];


            }
        }

        /// <summary>
        /// With the same thresh, Rank plus Nullity equals n.
        /// </summary>
        int Rank(double thresh = -1.0)
        {
            int j, nr = 0;
            this.tsh = thresh >= 0.0 ? thresh : 0.5 * Math.Sqrt(this.m + this.n + 1) * this.w[0] * this.eps;
            for (j = 0; j < n; ++j)
                if (this.w[j] > tsh) ++nr;
            return nr;
        }

        int Nullity(double thresh = -1.0)
        {
            int j, nn = 0;
            this.tsh = thresh >= 0.0 ? thresh : 0.5 * Math.Sqrt(this.m + this.n + 1) * this.w[0] * this.eps;
            for (j = 0; j < this.n; ++j)
                if (this.w[j] <= this.tsh) ++nn;
            return nn;
        }

        /// <summary>
        /// Rank sets tsh and returns the column count, so the test on tsh below selects exactly mm
        /// columns of u, an m by rank basis of the column space.
        /// </summary>
        void Range(out double[][] R, double thresh = -1.0)
        {
            int j, jj, jk;
            R = new double[m][];
            int mm = Rank(thresh);
            for (jj = 0; jj < m; ++jj) R[jj] = new double[mm];
            jk = 0;
            for (j = 0; j < n; ++j)
            {
                if (this.w[j] > this.tsh)
                {
                    for (jj = 0; jj < m; ++jj) R[jj][jk] = this.u[jj][j];
                    ++jk;
                }
            }
        }

        /// <summary>
        /// Nullity sets tsh in the same way; the v columns with w at or below tsh form an n by
        /// nullity basis of the vectors the matrix maps to (nearly) zero.
        /// </summary>
        void NullSpace(out double[][] N, double thresh = -1.0)
        {
            int j, jj, jk;
            N = new double[n][];
            int nn = this.Nullity(thresh);
            for (jj = 0; jj < n; ++jj) N[jj] = new double[nn];
            jk = 0;
            for (j = 0; j < n; ++j)
            {
                if (this.w[j] <= this.tsh)
                {
                    for (jj = 0; jj < n; ++jj) N[jj][jk] = this.v[jj][j];
                    ++jk;
                }
            }
        }

        /// <summary>
        /// Because w is sorted descending, this is the smallest over the largest singular value,
        /// between 0 and 1; zero signals a singular matrix, and values near zero an ill-conditioned
        /// one.
        /// </summary>
        double InvCondition()
        {
            if (this.w[0] <= 0.0 || this.w[n - 1] <= 0.0) return 0.0;
            else return this.w[n - 1] / this.w[0];
        }

        void Decompose()
        {
            bool flag;
            int i, its, j, jj, k, l = 0, nm = 0;
            double anorm, c, f, g = 0.0, h, s, scale, y, z,
                        rv1 = 0.0;
            double[] rv1_ = new double[n];
            g = scale = anorm = 0.0;
            // First stage: for each i, a Householder reflection on column i zeroes u below the
            // diagonal and gives w[i], and a second one on row i zeroes entries right of the
            // superdiagonal, whose value is carried in g into rv1_[i+1] on the next pass. l is
            // i+2, so l-1 indexes the column right after i. Entries are divided by scale, the sum
            // of their absolute values, before squaring and multiplied back afterwards, so the
            // squares do not overflow or underflow.
            for (i = 0; i < n; ++i)
            {
                l = i + 2;
                // For i = 0 this stores zero, since scale and g start at zero.
                rv1_[i] = scale * g;
                g = s = scale = 0.0;
                if (i < m)
                {
                    for (k = i; k < m; ++k) scale += Math.Abs(u[k][i]);
                    if (!scale.EqualTo(0, eps * 10.0))
                    {
                        for (k = i; k < m; ++k)
                        {
                            u[k][i] /= scale;
                            s += Math.Pow(u[k][i], 2);
                        }
                        f = u[i][i];
                        g = -NumericalRecipes.SIGN(Math.Sqrt(s), f);
                        h = f * g - s;
                        u[i][i] = f - g;
                        for (j = l - 1; j < n; ++j)
                        {
                            s = 0.0;
                            for (k = i; k < m; ++k) s += u[k][i] * u[k][j];
                            f = s / h;
                            for (k = i; k < m; ++k) u[k][j] += f * u[k][i];
                        }
                        for (k = i; k < m; ++k) u[k][i] *= scale;
                    }
                }
                w[i] = scale * g;
                g = s = scale = 0.0;
                if (i + 1 <= m && i + 1 != n)
                {
                    for (k = l - 1; k < n; ++k) scale += Math.Abs(u[i][k]);
                    if (!scale.EqualTo(0.0, 10.0 * eps))
                    {
                        for (k = l - 1; k < n; ++k)
                        {
                            u[i][k] /= scale;
                            s += Math.Pow(u[i][k], 2);
                        }
                        f = u[i][l - 1];
                        g = -NumericalRecipes.SIGN(Math.Sqrt(s), f);
                        h = f * g - s;
                        u[i][l - 1] = f - g;
                        for (k = l - 1; k < n; ++k) rv1_[k] = u[i][k] / h;
                        for (j = l - 1; j < m; ++j)
                        {
                            s = 0.0;
                            for (k = l - 1; k < n; ++k) s += u[j][k] * u[i][k];
                            for (k = l - 1; k < n; ++k) u[j][k] += s * rv1_[k];
                        }
                        for (k = l - 1; k < n; ++k) u[i][k] *= scale;
                    }
                }
                // anorm is the largest |diagonal| + |superdiagonal| of the bidiagonal form; the
                // later tests multiply eps by it, so negligible is judged relative to the size of
                // the matrix.
                anorm = Math.Max(anorm, (Math.Abs(w[i]) + Math.Abs(rv1_[i])));
            }
            // Second stage: builds v from the stored row reflections, starting at the last row; g
            // carries rv1_ of the row below from the previous pass, and l the index of that row.
            for (i = n - 1; i >= 0; --i)
            {
                if (i < n - 1)
                {
                    if (!g.EqualTo(0.0, 10.0 * eps))
                    {
                        for (j = l; j < n; ++j)
                            v[j][i] = (u[i][j] / u[i][l]) / g;
                        for (j = l; j < n; ++j)
                        {
                            s = 0.0;
                            for (k = l; k < n; ++k) s += u[i][k] * v[k][j];
                            for (k = l; k < n; ++k) v[k][j] += s * v[k][i];
                        }
                    }
                    for (j = l; j < n; ++j) v[i][j] = v[j][i] = 0.0;
                }
                v[i][i] = 1.0;
                g = rv1_[i];
                l = i;
            }
            // Third stage: turns the column reflections stored in u into left singular vectors in
            // place for the first min(m, n) columns; where w[i] is negligible the column is
            // zeroed, and the increment at the end sets its diagonal entry.
            for (i = Math.Min(m, n) - 1; i >= 0; --i)
            {
                l = i + 1;
                g = w[i];
                for (j = l; j < n; ++j) u[i][j] = 0.0;
                if (!g.EqualTo(0.0, 10.0 * eps))
                {
                    g = 1.0 / g;
                    for (j = l; j < n; ++j)
                    {
                        s = 0.0;
                        for (k = l; k < m; ++k) s += u[k][i] * u[k][j];
                        f = (s / u[i][i])*g;
                        for (k = i; k < m; ++k) u[k][j] += f * u[k][i];
                    }
                    for (j = i; j < m; ++j) u[j][i] *= g;
                }
                else for (j = i; j < m; ++j) u[j][i] = 0.0;
                ++u[i][i];
            }
            // Fourth stage: diagonalises the bidiagonal matrix one singular value at a time from
            // the last, with at most 30 sweeps for each before throwing.
            for (k = n - 1; k >= 0; --k)
            {
                for (its = 0; its < 30; ++its)
                {
                    flag = true;
                    // Searches down from k for the start l of an unreduced block. It stops with
                    // flag false when the superdiagonal rv1_[l] is negligible, or at l = 0, and
                    // with flag true when the diagonal w[l-1] is negligible; in that case the
                    // rotations below cancel rv1_[l] so the matrix splits there.
                    for (l = k; l >= 0; --l)
                    {
                        nm = l - 1;
                        if (l == 0 || Math.Abs(rv1_[l]) <= eps * anorm)
                        {
                            flag = false;
                            break;
                        }
                        if (Math.Abs(w[nm]) <= eps * anorm)
                            break;
                    }
                    if (flag)
                    {
                        c = 0.0;
                        s = 1.0;
                        for (i = l; i < k + 1; ++i)
                        {
                            f = s * rv1_[i];
                            rv1_[i] = c * rv1_[i];
                            if (Math.Abs(f) <= eps * anorm)
                                break;
                            g = w[i];
                            h = Pythag(f, g);
                            w[i] = h;
                            h = 1.0 / h;
                            c = g * h;
                            s = -f * h;
                            for (j = 0; j < m; ++j)
                            {
                                y = u[j][nm];
                                z = u[j][i];
                                u[j][nm] = y * c + z * s;
                                u[j][i] = z * c - y * s;
                            }
                        }
                    }
                    z = w[k];
                    // l == k means w[k] has converged; a negative value is made positive by also
                    // flipping the matching column of v, which keeps u·diag(w)·vᵀ unchanged.
                    if (l == k)
                    {
                        if (z < 0.0)
                        {
                            w[k] = -z;
                            for (j = 0; j < n; ++j) v[j][k] = -v[j][k];
                        }
                        break;
                    }
                    else
                    {
                        if (its == 29)
                            throw new Exception("No convergence within 30 iterations in SVD");
                        // The shift f comes from the bottom 2×2 block (w[k-1], w[k], rv1_[k-1],
                        // rv1_[k]); rv1 starts as the top diagonal value w[l] and then carries the
                        // running diagonal entry as the sweep moves from l to k.
                        rv1 = w[l];
                        nm = k - 1;
                        y = w[nm];
                        g = rv1_[nm];
                        h = rv1_[k];
                        f = ((y - z) * (y + z) + (g - h) * (g + h)) / (2.0 * h * y);
                        g = Pythag(f, 1.0);
                        f = ((rv1 - z) * (rv1 + z) + h * ((y / (f + NumericalRecipes.SIGN(g, f))) - h)) / rv1;
                        c = s = 1.0;
                        // Each step applies one Givens rotation to columns j and j+1 of v and
                        // another to the same columns of u, renewing w[j] and rv1_[j]; if the
                        // rotation length z is negligible, c and s keep their previous values.
                        for (j = l; j <= nm; j++)
                        {
                            i = j + 1;
                            g = rv1_[i];
                            y = w[i];
                            h = s * g;
                            g = c * g;
                            z = Pythag(f, h);
                            rv1_[j] = z;
                            c = f / z;
                            s = h / z;
                            f = rv1 * c + g * s;
                            g = g * c - rv1 * s;
                            h = y * s;
                            y *= c;
                            for (jj = 0; jj < n; ++jj)
                            {
                                rv1 = v[jj][j];
                                z = v[jj][i];
                                v[jj][j] = rv1 * c + z * s;
                                v[jj][i] = z * c - rv1 * s;
                            }
                            z = Pythag(f, h);
                            w[j] = z;
                            if (!z.EqualTo(0.0, 10.0 * eps))
                            {
                                z = 1.0 / z;
                                c = f * z;
                                s = h * z;
                            }
                            f = c * g + s * y;
                            rv1 = c * y - s * g;
                            for (jj = 0; jj < m; ++jj)
                            {
                                y = u[jj][j];
                                z = u[jj][i];
                                u[jj][j] = y * c + z * s;
                                u[jj][i] = z * c - y * s;
                            }
                        }
                        // After the sweep the coupling left of the block is zero, rv1_[k] holds
                        // the new superdiagonal f and w[k] the new diagonal value.
                        rv1_[l] = 0.0;
                        rv1_[k] = f;
                        w[k] = rv1;
                    }
                }
            }
        }


        /// <summary>
        /// Shell sort into descending order of w that moves the matching columns of u and v along,
        /// so the factorisation still holds. Increments follow 1, 4, 13, 40…; for n = 5 the first
        /// loop stops at 13, and the sort passes use 4 and then 1.
        /// </summary>
        void Reorder()
        {
            int i, j, k, s, inc = 1;
            double sw;
            double[] su = new double[m], sv = new double[n];
            do { inc *= 3; inc++; } while (inc <= n);
            do
            {
                inc /= 3;
                for (i = inc; i < n; ++i)
                {
                    sw = w[i];
                    for (k = 0; k < m; ++k) su[k] = u[k][i];
                    for (k = 0; k < n; ++k) sv[k] = v[k][i];
                    j = i;
                    // The break at j < inc stops before w[j - inc] would index below zero.
                    while (w[j - inc] < sw)
                    {
                        w[j] = w[j - inc];
                        for (k = 0; k < m; ++k) u[k][j] = u[k][j - inc];
                        for (k = 0; k < n; ++k) v[k][j] = v[k][j - inc];
                        j -= inc;
                        if (j < inc) break;
                    }
                    w[j] = sw;
                    for (k = 0; k < m; ++k) u[k][j] = su[k];
                    for (k = 0; k < n; ++k) v[k][j] = sv[k];
                }
            } while (inc > 1);
            // Singular vectors are fixed only up to a joint sign; flipping a u and v column pair
            // when more than (m + n)/2 of their entries are negative leaves the product unchanged
            // and makes the signs repeatable.
            for (k = 0; k < n; ++k)
            {
                s = 0;
                for (i = 0; i < m; ++i) if (u[i][k] < 0.0) ++s;
                for (j = 0; j < n; ++j) if (v[j][k] < 0.0) ++s;
                if (s > (m + n) / 2)
                {
                    for (i = 0; i < m; ++i) u[i][k] = -u[i][k];
                    for (j = 0; j < n; ++j) v[j][k] = -v[j][k];
                }
            }
        }

        /// <summary>
        /// Returns √(a²+b²) by factoring out the larger magnitude, so squaring cannot overflow; for
        /// a = 3, b = 4 it gives 4·√(1+0.5625) = 5. When absb is zero under EqualTo with 1e-14, it
        /// returns 0 instead of dividing by it.
        /// </summary>
        double Pythag(double a, double b)
        {
            double absa = Math.Abs(a), absb = Math.Abs(b);
            if (absa > absb)
                return absa * Math.Sqrt(1.0 + Math.Pow(absb / absa, 2));
            else
                return absb.EqualTo(0.0, 1.0e-14) ? 0.0 :
                    absb * Math.Sqrt(1.0 + Math.Pow(absa / absb, 2));
        }

        /// <summary>
        /// Returns singular value on the diagonal
        /// </summary>
        /// <param name="i">Index of s.v. 0 &lt i</param>
        /// <returns>value of the  diagonal element returned as double</returns>
        public double GetSV(int i)
        {
            // w is in descending order, so i = 0 gives the largest singular value.
            if (i > n - 1)
                throw new Exception("Singular Value index does not exist");
            return w[i];
        }

        /// <summary>
        ///  returns u matrix in the svd decomposition
        /// </summary>
        /// <param name="u_">m &gt u_.GetLength(0); length of u_[i] = n &lt u_.GetLength(1)</param>
        public void GetU(out double[][] u_)
        {
            // The columns of u are the left singular vectors in the same order as w.
            u_ = u.Copy();
        }

        /// <summary>
        /// returns the singular values of the matrix  m &gt length of eigen &lt n
        /// </summary>
        /// <param name="eigen">Singular values stored in input vector</param>
        public void Eigenvalues(out double[] eigen)
        {
            // Gives the singular values in w in descending order; for a symmetric positive
            // semidefinite matrix these coincide with its eigenvalues.
            eigen = w.Copy();
        }
    }
}
