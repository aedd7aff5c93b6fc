/*
 * Gives the Lévy distribution with location and scale in closed form, with mass only to the right
 * of location. The constructor rejects scale below 1e-8 and caches the density's constant factor.
 * The cumulative is the complementary error function of sqrt(0.5/y). The inverse solves that
 * relation through ErrorFunction.Inverse and refuses probabilities within 1e-8 of 0 or 1.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Levy distribution
    /// </summary>
    public class LevyDistribution : Distribution
    {
        private readonly double threshold;
        private readonly double coeff;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">location parameter</param>
        /// <param name="scale_">scale parameter</param>
        public LevyDistribution(double location_, double scale_)
        {
            location = location_;
            scale = scale_;
            threshold = 1e-8;

            if (scale < threshold)
            {
                throw new Exception("Invalid parameter in Levy distribution");
            }

            // 1 / (sqrt(2π) * scale): the standardized density's constant, with the 1/scale needed
            // for a density in x.
            coeff = 1 / Math.Sqrt(2 * Math.PI) / scale;
        }

        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">argument</param>
        /// <returns></returns>
        public override double Density(double x)
        {
            double y = Standardize(x);
            // Returning at y ≤ 0 avoids dividing by zero in 0.5 / y and the power below.
            if (y <= 0)
            {
                return 0;
            }
            return coeff * Math.Exp(-0.5 / y) / Math.Pow(y, 1.5);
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
                return 0;
            }
            // As y grows, sqrt(0.5 / y) tends to 0 and erfc(0) = 1, so the cumulative approaches 1
            // from below.
            return ErrorFunction.Complementary(Math.Sqrt(0.5 / y));
        }

        /// <summary>
        /// Inverse cumulative function
        /// </summary>
        /// <param name="y">value whose inverse is required</param>
        /// <returns></returns>
        public override double CumulativeInverse(double y)
        {
            // Near either end the inverse's error-function term tends to 0 or grows without bound,
            // so these probabilities are refused.
            if (y < threshold || y > 1 - threshold)
            {
                throw new Exception("Cannot calculate cumulative inverse in Levy distribution");
            }
            // Inverts erfc(sqrt(0.5/y)) = p, using erfc⁻¹(p) = erf⁻¹(1 - p), so y = 0.5 / erf⁻¹(1
            // - p)² before shifting and scaling back to x.
            return location + scale * 0.5 / Math.Pow(ErrorFunction.Inverse(1 - y), 2);
        }
    }
}
