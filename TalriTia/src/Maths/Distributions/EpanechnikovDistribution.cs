/*
 * Gives the Epanechnikov kernel on [-1, 1], with density 0.75(1 - x²) and a closed-form
 * cumulative. It has no location or scale of its own. Its inverse throws, so callers such as the
 * kernel density class invert their own cumulative instead.
 */
using System;

namespace TalriTia.Maths.Distributions
{
    public class EpanechnikovDistribution : Distribution
    {
        public EpanechnikovDistribution()
        {
            
        }

        public override double Density(double x)
        {
            if (Math.Abs(x) > 1)
            {
                return 0;
            }
            return 0.75 * (1 - Math.Pow(x, 2));
        }

        public override double Cumulative(double x)
        {
            if (x < -1)
            {
                return 0;
            }
            if (x > 1)
            {
                return 1;
            }
            // Integral of the density from -1: x = 0 gives 0.25 * 2 = 0.5, and x = 1 gives 1.
            return 0.25 * (3 * x - Math.Pow(x, 3) + 2);
        }

        public override double CumulativeInverse(double y)
        {
            throw new Exception("Cumulative inverse not implemented for Epanechnikov distribution");
        }
    }
}
