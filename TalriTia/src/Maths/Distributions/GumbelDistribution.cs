/*
 * Gives the Gumbel distribution in closed form on the standardized variable, over the whole real
 * line. The constructor rejects scale below 1e-8. The inverse applies the double logarithm
 * directly, so y of 0 or 1 yields infinite values rather than an exception.
 */
using System;

namespace TalriTia.Maths.Distributions
{
    public class GumbelDistribution : Distribution
    {
        private readonly double threshold;

        public GumbelDistribution(double location_, double scale_)
        {
            location = location_;
            scale = scale_;
            threshold = 1e-8;

            if (scale < threshold)
            {
                throw new Exception("Invalid parameter in Gumbel distribution");
            }
        }

        public override double Density(double x)
        {
            double s = Standardize(x);
            // Dividing by scale turns the standardized density into a density in x.
            return Math.Exp(-s - Math.Exp(-s)) / scale;
        }

        public override double Cumulative(double x)
        {
            return Math.Exp(-Math.Exp(-Standardize(x)));
        }

        public override double CumulativeInverse(double y)
        {
            // Example: y = e^-1 gives log(-log y) = 0, so the result is location.
            return location - scale * Math.Log(-Math.Log(y));
        }
    }
}
