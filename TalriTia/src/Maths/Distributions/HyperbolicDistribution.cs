/*
 * Gives a generalized hyperbolic distribution with parameters lambda, alpha and beta on the
 * standardized variable. The constructor validates the parameters and folds every constant factor
 * into coeff, so that Density needs only one Bessel call per point. Only Density is overridden.
 * The cumulative therefore comes from the base class's integration grid and the inverse from its
 * Newton iteration, both configured at the end of the constructor.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    public class HyperbolicDistribution : Distribution
    {
        private readonly double threshold;
        private readonly double lambda;
        private readonly double alpha;
        private readonly double beta;
        private readonly double coeff;
        private readonly double lambdaMinusHalf;

        public HyperbolicDistribution(double location_, double scale_, double lambda_, double alpha_, double beta_)
        {
            location = location_;
            scale = scale_;
            lambda = lambda_;
            alpha = alpha_;
            beta = beta_;
            threshold = 1e-8;

            // Three accepted regimes. Positive lambda and lambda near zero both need |beta|
            // strictly below alpha by 1e-8. Negative lambda allows |beta| up to alpha plus 1e-8,
            // which is the edge case handled below.
            bool parameterCheck = false;

            if (scale >= threshold && Math.Abs(beta) < alpha - threshold && lambda > threshold)
            {
                parameterCheck = true;
            }
            else if (scale > threshold && Math.Abs(beta) < alpha - threshold && Math.Abs(lambda) < threshold)
            {
                parameterCheck = true;
            }
            else if (scale > threshold && Math.Abs(beta) < alpha + threshold && lambda < -threshold)
            {
                parameterCheck = true;
            }

            if (!parameterCheck)
            {
                throw new Exception("Invalid parameter in Hyperbolic distribution");
            }

            // Clamping at zero stops rounding near |beta| = alpha from producing the square root
            // of a negative number.
            double deltaAlpha = Math.Sqrt(Math.Max(alpha * alpha - beta * beta, 0.0));
            lambdaMinusHalf = lambda - 0.5;
            // At |beta| = alpha, which only negative lambda admits, deltaAlpha^lambda /
            // K_lambda(deltaAlpha) takes its limit 2^(1 + lambda) / Gamma(-lambda).
            bool atEdge = deltaAlpha < threshold;
            double numerator = (atEdge ? Math.Pow(2.0, 1.0 + lambda) : Math.Pow(deltaAlpha, lambda)) / Math.Pow(alpha, lambdaMinusHalf);
            double denominator = atEdge ? Math.Exp(GammaFunction.Log(-lambda)) : BesselFunction.ModifiedBesselK(deltaAlpha, lambda);
            // C_SQRT2PI is sqrt(2*pi). Dividing by scale turns the standardized density
            // into a density in x.
            coeff = numerator / denominator / Constant.C_SQRT2PI / scale;

            // The settings must be in place before the first Cumulative call, because the base
            // class builds its grid lazily with them.
            SetCumulativeIntegration(32, 1e-8);
            SetInversionNewton(100, 1e-9);
        }

        public override double Density(double x)
        {
            double s = Standardize(x);
            // gamma is sqrt(1 + s²), which enters both the Bessel argument and the power term; s =
            // 0 gives 1.
            double gamma = Math.Sqrt(1 + s * s);
            double numerator = BesselFunction.ModifiedBesselK(alpha * gamma, lambdaMinusHalf);
            double exponent = Math.Exp(beta * s);
            double pol = Math.Pow(gamma, lambdaMinusHalf);
            return coeff * numerator * exponent * pol;
        }
    }
}
