/*
 * Gives the gamma distribution with shape k and scale theta, supported on x > 0. When k is 1
 * within 1e-13, the flag standard selects the exponential closed forms for density, cumulative and
 * inverse. Otherwise the density uses a precomputed normalising constant, the cumulative uses
 * GammaFunction.GammaP at x/theta, and the inverse falls back to the base class's numerical
 * inversion, which calls back into these overrides. Probabilities 0 and 1 map straight to
 * double.MinValue and double.MaxValue. Moment returns raw moments as a running product.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Gamma distribution
    /// </summary>
    public class GammaDistribution : Distribution
    {
        /// <summary>
        /// True when k is treated as exactly 1; coeff is then never assigned and must not be used.
        /// </summary>
        private readonly bool standard;
        private readonly double k;                 // shape parameter
        private readonly double theta;             // scale parameter
        /// <summary>
        /// Normalising constant of the density, equal to exp(GammaFunction.Log(k)) * theta^k, so
        /// each Density call needs only one power and one exponential.
        /// </summary>
        private readonly double coeff;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="k_">shape parameter</param>
        /// <param name="theta_">scale parameter</param>
        public GammaDistribution(double k_ = 1.0, double theta_ = 1.0)
        {
            k = k_;
            theta = theta_;

            // Both parameters must be strictly positive, and zero is rejected as well.
            if (k <= 0)
            {
                throw new Exception("Parameter k negative in Gamma distribution");
            }
            if (theta <= 0)
            { 
                throw new Exception("Parameter theta negative in Gamma distribution");
            }

            if (DoubleExtension.EqualTo(k, 1.0, 1e-13))
            {
                standard = true;
            }
            else
            {
                standard = false;
                coeff = Math.Exp(GammaFunction.Log(k)) * Math.Pow(theta, k);
            }
        }

        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Density(double x)
        {
            double density;
            // Zero and negative arguments lie outside the support, which also keeps Math.Pow(x, k
            // - 1) away from x = 0.
            if (x <= 0)
            {
                density = 0;
            }
            else
            {
                if (standard)
                {
                    // For k = 1 the density is the exponential, for example theta 2 and x = 2 give
                    // e^-1 / 2 ≈ 0.184.
                    density = Math.Exp(-x / theta) / theta;
                }
                else
                {
                    density = Math.Pow(x, k - 1) * Math.Exp(-x / theta) / coeff;
                }
            }
            return density;
        }

        /// <summary>
        /// Cumulative function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Cumulative(double x)
        {
            double cumulative;
            if (x <= 0)
            {
                cumulative = 0;
            }
            else
            {
                if (standard)
                {
                    // Example: theta 2 and x = 2 give 1 - e^-1 ≈ 0.632.
                    cumulative = 1 - Math.Exp(-x / theta);
                }
                else
                {
                    cumulative = GammaFunction.GammaP(k, x / theta);
                }
            }
            return cumulative;
        }

        /// <summary>
        /// Inverse cumulative function
        /// </summary>
        /// <param name="y">value whose inverse is required</param>
        /// <returns></returns>
        public override double CumulativeInverse(double y)
        {
            if (y < 0 || y > 1)
            {
                throw new Exception("y < 0 or y > 1 in inverse cumulative of Gamma distribution");
            }
            double inverse;
            // Endpoints are caught before any formula runs, since log(1 - y) is infinite at y = 1.
            if (DoubleExtension.EqualTo(y, 0, 1e-13))
            {
                inverse = double.MinValue;
            } 
            else if (DoubleExtension.EqualTo(y, 1, 1e-13))
            {
                inverse = double.MaxValue;
            }
            else
            {
                if (standard)
                {
                    // Closed-form exponential quantile: theta 2 and y = 0.5 give 2 ln 2 ≈ 1.386.
                    inverse = -theta * Math.Log(1 - y);
                }
                else
                {
                    // The base routine uses this class's Cumulative and Density through virtual
                    // dispatch, so the numerical inversion works on the exact gamma cumulative.
                    inverse = base.CumulativeInverse(y);
                }
            }
            return inverse;
        }

        /// <summary>
        /// Calculate moment
        /// </summary>
        /// <param name="m">moment order</param>
        /// <returns></returns>
        public override double Moment(int m)
        {
            // Order 0 skips the loop and returns 1.
            if (m < 0)
            {
                throw new Exception("Cannot calculate moment of negative order in Gamma distribution");
            }
            // Order m is the raw moment theta^m * k(k+1)...(k+m-1): k = 2 and theta = 3 give 1, 6
            // and 54 for orders 0, 1 and 2.
            double moment = 1.0;
            for (int i = 0; i < m; i++)
            {
                moment *= (k + i) * theta;
            }
            return moment;
        }
    }
}
