/*
 * Gives the Fréchet distribution with location, scale and tail index alpha, in closed form on the
 * standardized variable s. Mass lies only at s ≥ 0. The constructor rejects scale or alpha below
 * 1e-8, and it caches alpha/scale and 1/alpha for the density and the inverse.
 */
using System;

namespace TalriTia.Maths.Distributions
{
    public class FrechetDistribution : Distribution
    {
        private readonly double alpha;
        private readonly double alphaOverSigma;
        private readonly double oneOverAlpha;
        private readonly double threshold;

        public FrechetDistribution(double location_, double scale_, double alpha_)
        {
            location = location_;
            scale = scale_;
            alpha = alpha_;
            threshold = 1e-8;

            if (scale < threshold || alpha < threshold)
            {
                throw new Exception("Invalid parameter in Frechet distribution");
            }

            alphaOverSigma = alpha / scale;
            oneOverAlpha = 1 / alpha;
        }

        public override double Density(double x)
        {
            double s = Standardize(x);
            // Values left of location carry no density. At s = 0, Math.Pow(0, -alpha) is positive
            // infinity, so the cumulative evaluates to exp(-∞) = 0.
            if (s < 0)
            {
                return 0.0;
            }
            return alphaOverSigma * Math.Pow(s, -alpha - 1) * Math.Exp(-Math.Pow(s, -alpha));
        }

        public override double Cumulative(double x)
        {
            double s = Standardize(x);
            if (s < 0)
            {
                return 0.0;
            }
            return Math.Exp(-Math.Pow(s, -alpha));
        }

        public override double CumulativeInverse(double y)
        {
            // Probabilities below 1e-8 are refused because -log(y) grows without bound there.
            if (y < threshold)
            {
                throw new Exception("Cannot calculate cumulative inverse in Frechet distribution");
            }
            // Example: y = e^-1 gives -log(y) = 1, so the result is location + scale.
            return location + scale * Math.Pow(-Math.Log(y), -oneOverAlpha);
        }
    }
}
