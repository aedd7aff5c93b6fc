/*
 * Cauchy distribution with a given location and scale, using the closed-form density, the
 * arctangent cumulative and its tangent inverse on the standardized variable.
 */
using System;

namespace TalriTia.Maths.Distributions
{
    public class CauchyDistribution : Distribution
    {
        // Data

        private double threshold;

        private double coeff;

        // Constructors

        public CauchyDistribution(double location_, double scale_)
        {
            location = location_;
            scale = scale_;

            // Shared floor: the constructor rejects scales below it, and CumulativeInverse rejects
            // probabilities within it of 0 or 1, where the tangent diverges.
            threshold = 1e-8;

            if (scale < threshold)
            {
                throw new Exception("Invalid parameter in Cauchy distribution");
            }

            // Peak density 1/(π·scale), so Density(location) equals coeff.
            coeff = 1.0 / Math.PI / scale;
        }

        // Distribution methods

        public override double Density(double x)
        {
            // http://en.wikipedia.org/wiki/Cauchy_distribution

            double u = Standardize(x);

            return coeff / (1.0 + u * u);
        }

        public override double Cumulative(double x)
        {
            // http://en.wikipedia.org/wiki/Cauchy_distribution

            double u = Standardize(x);

            return 0.5 + Math.Atan(u) / Math.PI;
        }

        public override double CumulativeInverse(double y)
        {
            if (y < threshold || y > 1.0 - threshold)
            {
                throw new Exception("Cannot calculate inverse cumulative at 0 or 1");
            }
            
            // Example: y = 0.75 gives tan(π/4) = 1, which maps to one scale above the location.
            double u = Math.Tan(Math.PI * (y - 0.5));

            return StandardizeInverse(u);
        }
    }
}
