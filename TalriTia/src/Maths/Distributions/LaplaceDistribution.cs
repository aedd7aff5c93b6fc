using System;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Laplace distribution
    /// </summary>
    public class LaplaceDistribution : Distribution
    {
        private readonly double threshold;
        private readonly double twoSigma;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">location parameter</param>
        /// <param name="scale_">scale parameter</param>
        public LaplaceDistribution(double location_, double scale_)
        {
            location = location_;
            scale = scale_;
            threshold = 1e-8;

            if (scale < threshold)
            {
                throw new Exception("Invalid parameter in Laplace distribution");
            }

            // twoSigma is the density denominator, precomputed once.
            twoSigma = 2 * scale;
        }

        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">argument</param>
        /// <returns></returns>
        public override double Density(double x)
        {
            double y = Standardize(x);
            return Math.Exp(-Math.Abs(y)) / twoSigma;
        }

        /// <summary>
        /// Cumulative function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Cumulative(double x)
        {
            double y = Standardize(x);
            // The cumulative is split at location, where both halves equal 0.5.
            if (y < 0)
            {
                return 0.5 * Math.Exp(y);
            }
            return 1.0 - 0.5 * Math.Exp(-y);
        }

        /// <summary>
        /// Inverse cumulative function
        /// </summary>
        /// <param name="y">value whose inverse is required</param>
        /// <returns></returns>
        public override double CumulativeInverse(double y)
        {
            // There is no range check. y = 0 gives negative infinity and y = 1 gives positive
            // infinity. For example, y = 0.25 gives location + scale*ln 0.5, about location -
            // 0.693*scale.
            if (y < 0.5)
            {
                return location + scale * Math.Log(2 * y);
            }
            return location - scale * Math.Log(2 * (1 - y));
        }
    }
}
