using System;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Normal-Inverse-Gaussian distribution
    /// </summary>
    /// <include file='Examples/Maths/Distributions/NormalInverseGaussianDistributionExample1.xml' path='NOTEs/NOTE[@name="Normal-inverse-Gaussian distribution example 1"]/*' />
    /// <include file='Examples/Maths/Distributions/NormalInverseGaussianDistributionExample1.cs' path='using TalriTia.Maths.Distributions' />
    /// <include file='Examples/Maths/Distributions/NormalInverseGaussianDistributionExample1.cs' path='code/Maths/Distributions/NormalInverseGaussianDistributionExample1/*' />
    public class NormalInverseGaussianDistribution : Distribution
    {
        double threshold;
        double alpha;
        double beta;
        double coeff;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">Location parameter (mean)</param>
        /// <param name="scale_">Scale parameter (std dev)</param>
        /// <param name="alpha_">first shape parameter in (0,inf)</param>
        /// <param name="beta_">second shape parameter in (-alpha,alpha). This distribution becomes symmetrical only for beta = 0</param>
        public NormalInverseGaussianDistribution(double location_, double scale_, double alpha_, double beta_)
        {
            location = location_;
            scale = scale_;
            alpha = alpha_;
            beta = beta_;
            threshold = 1e-8;

            bool ok = false;
            // Requires a scale of at least 1e-8 and |beta| below alpha + 1e-8.
            if (scale >= threshold && Math.Abs(beta) < alpha + threshold)
                ok = true;

            if (!ok)
                throw new Exception("Invalid parameter in Normal-inverse-Gaussian distribution");

            double sqrt = Math.Sqrt(alpha * alpha - beta * beta);
            // Normalising constant alpha*e^sqrt(alpha^2 - beta^2)/(pi*scale). Alpha = 1, beta = 0
            // and scale = 1 give e/pi, about 0.865.
            coeff = alpha * Math.Exp(sqrt) / Math.PI / scale;

            SetInversionNewton(100 , 1e-9);
            SetCumulativeIntegration(32, 1e-8);
        }

        /// <summary>
        /// Probability density function
        /// </summary>
        /// <param name="x">Variate</param>
        /// <returns>Value of probability density function</returns>
        public override double Density(double x)
        {
            double z = Standardize(x);
            double sqrt = Math.Sqrt(1.0 + z * z);
            // Order-one Bessel K of alpha*sqrt(1+z^2), tilted by exp(beta*z) and evaluated at the
            // standardised z.
            return coeff * Functions.BesselFunction.ModifiedBesselK(alpha * sqrt, 1.0) * Math.Exp(beta * z) / sqrt;
        }
    }
}
