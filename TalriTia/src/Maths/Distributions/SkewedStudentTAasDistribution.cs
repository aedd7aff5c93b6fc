using System;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Aas's Skewed Student's t-Distribution
    /// </summary>
    /// <include file='Examples/Maths/Distributions/SkewedStudentTAasDistributionExample1.xml' path='NOTEs/NOTE[@name="Skewed Student T Aas distribution example 1"]/*' />
    /// <include file='Examples/Maths/Distributions/SkewedStudentTAasDistributionExample1.cs' path='using TalriTia.Maths.Distributions' />
    /// <include file='Examples/Maths/Distributions/SkewedStudentTAasDistributionExample1.cs' path='code/Maths/Distributions/SkewedStudentTAasDistributionExample1/*' />
    public class SkewedStudentTAasDistribution : Distribution
    {
        double nu;  // degrees of freedom
        double beta;
        double threshold;
        double coeff;
        double p;

        bool noSkew;
        StudentTDistribution noSkewDistribution;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">Location parameter (mean)</param>
        /// <param name="scale_">Scale parameter (std dev)</param>
        /// <param name="nu_">degrees of freedom in (0, +Inf)</param>
        /// <param name="beta_">skewness parameter, in (-Inf, +Inf) but conventional values cover only (-1, 1). This distribution becomes symmetric only for beta = 0.</param>
        public SkewedStudentTAasDistribution(double location_, double scale_, double nu_, double beta_)
        {
            location = location_;
            scale = scale_;
            nu = nu_;
            beta = beta_;
            threshold = 1e-8;

            bool ok = false;
            if (scale > threshold && nu > threshold)
                ok = true;

            if (!ok)
                throw new Exception("Invalid parameter in Aas's Skewed Student's t-distribution");

            // Near-zero beta goes to the Student t. Here coeff carries |beta|^p while the Bessel K
            // argument tends to zero, which would give zero times infinity.
            noSkew = Math.Abs(beta) < threshold;
            if (noSkew)
                noSkewDistribution = new StudentTDistribution(location, scale, nu);
            else
                noSkewDistribution = null;

            if (!noSkew)
            {
                p = (nu + 1.0) / 2.0;
                // Normalising constant 2^((1-nu)/2)*|beta|^p / (Gamma(nu/2)*sqrt(pi)*scale).
                // Example: nu = 3, beta = 0.5 and scale = 1 give p = 2 and coeff = 0.125/(pi/2),
                // about 0.0796.
                double num = Math.Pow(2.0, (1.0 - nu) / 2.0) * Math.Pow(Math.Abs(beta), p);
                double den = Math.Exp(Functions.GammaFunction.Log(nu / 2.0)) * Math.Sqrt(Math.PI) * scale;
                coeff = num / den;
            }

            // Settings for the base-class numerical inverse and cumulative, which are used
            // whenever beta is non-zero.
            SetInversionNewton(100, 1e-9);
            SetCumulativeIntegration(32, 1e-8);
        }
        /// <summary>
        /// Probability density function
        /// </summary>
        /// <param name="x">Variate</param>
        /// <returns>Value of probability density function</returns>
        public override double Density(double x)
        {
            double res;
            if (noSkew)
                res = noSkewDistribution.Density(x);
            else
            {
                double z = Standardize(x);
                double sz = Math.Sqrt(1.0 + z * z);
                double costant = 500.0;
                // Beyond |z| = 500, K_p(w) with w = |beta|*sz is replaced by its large-argument
                // expansion sqrt(pi/(2w))*e^(-w)*(1 + (4p^2-1)/(8w)). Folding e^(-w) into
                // exp(beta*z - w) keeps the two exponents from overflowing or underflowing
                // separately.
                if (Math.Abs(z) > costant)
                {
                    double absBeta_sz = Math.Abs(beta) * sz;
                    double first = Math.Sqrt(Math.PI) / Math.Sqrt(2.0 * absBeta_sz);
                    double second = Math.Exp(beta * z - absBeta_sz);
                    double third = 1.0;
                    double term1 = (4.0 * p * p - 1.0) / 8.0 / absBeta_sz;
                    third += term1;
                    second *= third;
                    res = coeff * first * second / Math.Pow(sz, p);
                }
                else
                    res = coeff * Functions.BesselFunction.ModifiedBesselK(Math.Abs(beta) * sz, p) * Math.Exp(beta * z) / Math.Pow(sz, p);
            }
            return res;
        }

        /// <summary>
        /// Cumulative probability function
        /// </summary>
        /// <param name="x">Variate</param>
        /// <returns>Value of cumulative distribution</returns>
        public override double Cumulative(double x)
        {
            if (noSkew)
            { return noSkewDistribution.Cumulative(x); }
            else
            {
                return base.Cumulative(x);
            }
        }

        /// <summary>
        /// Cumulative distribution inverse function
        /// </summary>
        /// <param name="y">Probability</param>
        /// <returns>Value of variate</returns>
        public override double CumulativeInverse(double y)
        {
            if (noSkew) return noSkewDistribution.CumulativeInverse(y);
            else return base.CumulativeInverse(y);
        }

        /// <summary>
        /// Returns the Moment for an orders
        /// </summary>
        /// <param name="m">Order (m-th order)</param>
        /// <returns>Returns the Moment for an order</returns>
        public override double Moment(int m)
        {
            // Moments exist here only for the symmetric case; otherwise this throws.
            if (noSkew)
                return noSkewDistribution.Moment(m);
            else throw new Exception("Moments not implemented for Aas's Skewed Student's t-distribution");
        }
    }
}
