/*
 * Gives the generalized extreme value distribution by choosing, from the sign of xi, one concrete
 * family and forwarding every call to it. Negative xi below -1e-8 gives a reversed Weibull,
 * positive xi above 1e-8 gives a Fréchet, and anything between gives a Gumbel. The parameters are
 * remapped so that all three share the same mu and sigma convention. The base location and scale
 * hold mu and sigma, but the evaluation itself comes only from the sub-distribution.
 */
namespace TalriTia.Maths.Distributions
{
    public class GeneralizedExtremeValueDistribution : Distribution
    {
        private readonly Distribution subDistribution;
        private readonly double threshold;

        public GeneralizedExtremeValueDistribution(double mu, double sigma, double xi)
        {
            location = mu;
            scale = sigma;
            threshold = 1e-8;

            if (xi < -threshold)
            {
                // Example: mu 0, sigma 1 and xi -0.5 give a reversed Weibull with location 2,
                // scale 2 and alpha 2; the negations keep scale and alpha positive.
                subDistribution = new ReversedWeibullDistribution(mu - sigma / xi, -sigma / xi, -1 / xi);
            }
            else if (xi > threshold)
            {
                // Example: mu 0, sigma 1 and xi 0.5 give a Fréchet with location -2, scale 2 and
                // alpha 2.
                subDistribution = new FrechetDistribution(mu - sigma / xi, sigma / xi, 1 / xi);
            }
            else
            {
                // The band of |xi| ≤ 1e-8 avoids dividing by a near-zero xi above.
                subDistribution = new GumbelDistribution(mu, sigma);
            }
        }

        public override double Density(double x)
        {
            return subDistribution.Density(x);
        }

        public override double Cumulative(double x)
        {
            return subDistribution.Cumulative(x);
        }

        public override double CumulativeInverse(double y)
        {
            return subDistribution.CumulativeInverse(y);
        }

        public override double Moment(int m)
        {
            return subDistribution.Moment(m);
        }
    }
}
