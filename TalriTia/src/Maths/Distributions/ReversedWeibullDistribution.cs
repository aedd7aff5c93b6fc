/*
 * Gives the reversed Weibull distribution with location, scale and shape alpha, with mass only at
 * or below location. In standardized y, the cumulative is exp(-(-y)^alpha) for y < 0 and 1 from
 * location upward. The constructor rejects scale or alpha below 1e-8 and caches alpha/scale and
 * 1/alpha. The inverse refuses probabilities above 1 - 1e-8. A probability of 0 makes -log(y)
 * infinite, so the result is negative infinity.
 */
using System;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Reversed Weibull distribution
    /// </summary>
    public class ReversedWeibullDistribution : Distribution
    {
        private readonly double alpha;
        private readonly double alphaOverSigma;
        private readonly double oneOverAlpha;
        private readonly double threshold;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">location parameter</param>
        /// <param name="scale_">scale parameter</param>
        /// <param name="alpha_">alpha parameter</param>
        public ReversedWeibullDistribution(double location_, double scale_, double alpha_)
        {
            location = location_;
            scale = scale_;
            alpha = alpha_;
            threshold = 1e-8;

            if (scale < threshold || alpha < threshold)
            {
                throw new Exception("Invalid parameter in Reversed Weibull distribution");
            }

            // alpha/scale combines the shape factor with the 1/scale needed to turn the
            // standardized density into a density in x.
            alphaOverSigma = alpha / scale;
            oneOverAlpha = 1 / alpha;
        }

        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Density(double x)
        {
            double y = Standardize(x);
            if (y < 0)
            {
                // Example: alpha 2, scale 1 and y = -1 give 2 * 1 * e^-1 ≈ 0.736.
                return alphaOverSigma * Math.Pow(-y, alpha - 1) * Math.Exp(-Math.Pow(-y, alpha));
            }
            return 0.0;
        }

        /// <summary>
        /// Cumulative function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Cumulative(double x)
        {
            double y = Standardize(x);
            if (y < 0)
            {
                // Example: y = -1 gives e^-1 for any alpha, since (-y)^alpha = 1.
                return Math.Exp(-Math.Pow(-y, alpha));
            }
            return 1.0;
        }

        /// <summary>
        /// Inverse cumulative function
        /// </summary>
        /// <param name="y">value whose inverse is required</param>
        /// <returns></returns>
        public override double CumulativeInverse(double y)
        {
            if (y > 1 - threshold)
            {
                throw new Exception("Cannot calculate cumulative inverse in Reversed Weibull distribution");
            }
            // Example: y = e^-1 gives (-log y)^(1/alpha) = 1, so x = location - scale.
            return location - scale * Math.Pow(-Math.Log(y), oneOverAlpha);
        }
    }
}
