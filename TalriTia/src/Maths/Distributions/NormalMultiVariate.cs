using System;


namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// N-Dimensional multivariate normal joint distribution
    /// </summary>
    /// <include file='Examples/Maths/Distributions/NormalMultiVariateExample1.xml' path='NOTEs/NOTE[@name="Normal multi-variate example 1"]/*' />
    /// <include file='Examples/Maths/Distributions/NormalMultiVariateExample1.cs' path='using TalriTia.Maths.Distributions' />
    /// <include file='Examples/Maths/Distributions/NormalMultiVariateExample1.cs' path='code/Maths/Distributions/NormalMultiVariateExample1/*' />
    public class NormalMultiVariate
    {
        /// <summary>
        /// Determinant, inverse and normalising constant are built once in the constructor and
        /// reused by every Density call.
        /// </summary>
        double[] mean;			// population mean
        double[][] vcv;			// population variance
        double[][] invVCV;		// inverse of VCV
        int n;
        double detVCV;			// determinant of VCV

        double coeff; // constant used in the density equation
        /// <summary>
        /// Constructor 1
        /// </summary>
        /// <param name="mean_">Array of means</param>
        /// <param name="vcv_">Array of variance-covariance matrix</param>
        public NormalMultiVariate(double[] mean_, double[][] vcv_)
        {
            mean = mean_.Copy();
            // n must be set before CalculateDetVCV and CalculateInvVCV run, since both branch on
            // the field n.
            n = mean.Length;
            vcv = vcv_.Copy();

            detVCV = CalculateDetVCV();
            // Normalising constant: the per-dimension factor raised to the power n, divided by the
            // square root of the determinant. A zero determinant makes it infinite and a negative
            // one makes it NaN.
            coeff = Math.Pow(0.3989422804014327, n) / Math.Sqrt(detVCV);

            invVCV = CalculateInvVCV();

            for (int i = 0; i < n; ++i)
            { if (!mean[i].EqualTo(0.0, 1e-13) || !vcv[i][i].EqualTo(1.0, 1e-13)) break; }
        }

        /// <summary>
        /// Constructor 2 for multivariate standard normal joint
        /// </summary>
        /// <param name="rho_">2-dimensional array of correlation</param>
        public NormalMultiVariate(double[][] rho_)
        {
            int n = rho_.Length;
            mean = new double[n].Set(0.0);
            vcv = rho_.Copy();

            // This sets the field, which the local n above shadows; the determinant and inverse
            // below read the field.
            this.n = mean.Length;
            detVCV = CalculateDetVCV();
            coeff = Math.Pow(0.3989422804014327, n) / Math.Sqrt(detVCV);

            invVCV = CalculateInvVCV();
        }


        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">random variable array</param>
        /// <returns>p.d.f.</returns>
        public double Density(double[] x)
        {
            // x must have at least n entries, and only the first n are read. Example: n = 1, mean
            // 0, variance 1 and x = {0} give coeff itself.
            return coeff * Math.Exp(-0.5 * InnerProduct(x));
        }

        #region Construction Functions

        /// <summary>
        /// This function caluclates the inverse of the variance-covariance matrix, Vij
        /// </summary>
        /// <returns>Array of inverse variance-covariance matrix, Vij</returns>
        double[][] CalculateInvVCV()
        {
            double[][] ans = new double[this.n][].SetSize(n);

            if (n < 1) throw new Exception("n < 1 in calculation of inverse VCV");
            else if (n == 1) ans[0][0] = 1.0 / vcv[0][0];
            else if (n == 2)
            {
                double det = this.CalculateDetVCV();
                // Adjugate divided by determinant. Example: vcv {{4,1},{1,2}} has determinant 7
                // and inverse {{2/7,-1/7},{-1/7,4/7}}.
                ans[0][0] = vcv[1][1] / det;
                ans[0][1] = -vcv[1][0] / det;
                ans[1][0] = -vcv[0][1] / det;
                ans[1][1] = vcv[0][0] / det;
            }
            else if (n == 3)
            {
                double det = this.CalculateDetVCV();
                // Each entry is an adjugate element divided by the determinant, so a zero
                // determinant gives infinities or NaN.
                ans[0][0] = (vcv[1][1] * vcv[2][2] - vcv[1][2] * vcv[2][1]) / det;
                ans[0][1] = (vcv[0][2] * vcv[2][1] - vcv[0][1] * vcv[2][2]) / det;
                ans[0][2] = (vcv[0][1] * vcv[1][2] - vcv[0][2] * vcv[1][1]) / det;

                ans[1][0] = (vcv[1][2] * vcv[2][0] - vcv[1][0] * vcv[2][2]) / det;
                ans[1][1] = (vcv[0][0] * vcv[2][2] - vcv[0][2] * vcv[2][0]) / det;
                ans[1][2] = (vcv[0][2] * vcv[1][0] - vcv[0][0] * vcv[1][2]) / det;

                ans[2][0] = (vcv[1][0] * vcv[2][1] - vcv[1][1] * vcv[2][0]) / det;
                ans[2][1] = (vcv[0][1] * vcv[2][0] - vcv[0][0] * vcv[2][1]) / det;
                ans[2][2] = (vcv[0][0] * vcv[1][1] - vcv[0][1] * vcv[1][0]) / det;
            }
            else new Algebra.LUDecomposition(vcv).Inverse(out ans);

            return ans;
        }

        /// <summary>
        /// This function caluclates determinant of the variance-covariance matrix, |Vij|
        /// </summary>
        double CalculateDetVCV()
        {
            if (n < 1) throw new Exception("n < 1 in calculation of determinant of VCV");

            if (n == 1) return vcv[0][0];

            else if (n == 2) return vcv[0][0] * vcv[1][1] - vcv[0][1] * vcv[1][0];

            else if (n == 3) return vcv[0][0] * (vcv[1][1] * vcv[2][2] - vcv[1][2] * vcv[2][1]) + vcv[0][1] * (vcv[1][2] * vcv[2][0] - vcv[1][0] * vcv[2][2]) + vcv[0][2] * (vcv[1][0] * vcv[2][1] - vcv[1][1] * vcv[2][0]);

            return new Algebra.LUDecomposition(vcv).Det();
        }

        /// <summary>
        /// This function caluclates the inner product of the multivariate normal distribution 
        /// </summary>
        /// <param name="x"> Array of random variable</param>
        /// <returns>double: inner product of of multi-variate normal distribution</returns>
        double InnerProduct(double[] x)
        {
            double[] mean_minus_x = new double[n];
            for (int a = 0; a < n; ++a)
                mean_minus_x[a] = x[a] - mean[a];

            #region set up into one formular

            if (n < 1) throw new Exception("ERROR! n < 1 in calculation of inner product");
            else if (n == 1) return mean_minus_x[0] * mean_minus_x[0] / vcv[0][0];

            else if (n == 2)
                return (mean_minus_x[0] * (mean_minus_x[0] * vcv[1][1] - mean_minus_x[1] * vcv[0][1])
                    + mean_minus_x[1] * (mean_minus_x[1] * vcv[0][0] - mean_minus_x[0] * vcv[1][0]))
                    / detVCV;

            else
            {
                double[] inner_arr = new double[n];
                for (int i = 0; i < n; ++i)
                {
                    // Row i of invVCV dotted with x - mean; the outer dot product then forms
                    // (x-mean)' invVCV (x-mean).
                    inner_arr[i] = VectorAlgebra.InnerProduct(invVCV[i], mean_minus_x);
                }

                return VectorAlgebra.InnerProduct(inner_arr, mean_minus_x);
            }
            #endregion
        }

        #endregion
    }
}
