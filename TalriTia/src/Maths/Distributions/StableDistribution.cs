using System;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Stable distribution with 4 parameters
    /// </summary>
    /// <include file='Examples/Maths/Distributions/StableDistributionExample1.xml' path='NOTEs/NOTE[@name="Stable distribution example 1"]/*' />
    /// <include file='Examples/Maths/Distributions/StableDistributionExample1.cs' path='using TalriTia.Maths.Distributions' />
    /// <include file='Examples/Maths/Distributions/StableDistributionExample1.cs' path='code/Maths/Distributions/StableDistributionExample1/*' />
    public class StableDistribution : Distribution
    {
        double threshold;
        double alpha;
        double beta;
	    double coeff;
        double low, up;
        int nInt;

        /// <summary>
        /// Constructor based on alpha and beta, ie with Nolan's parametrization
        /// </summary>
        /// <param name="location_">Location parameter (mean for most distributions)</param>
        /// <param name="scale_">Scale parameter (std dev for Gaussian, proportional for most distributions)</param>
        /// <param name="alpha_">Characteristic exponent in (0,2]</param>
        /// <param name="beta_">Skewness in [-1,1], 0  gives a symmetric distribution, -1 pure left skewed distribution, +1 pure right skewed distribution</param>
        public StableDistribution(double location_, double scale_, double alpha_, double beta_)
        {
            location = location_;
            scale = scale_;
            alpha = alpha_;
            beta = beta_;
            // Tolerance used both for parameter validation and for the alpha = 1 and beta = 0
            // checks in StableCharacteristic.
            threshold = 1e-8;

            if (scale < threshold || alpha < threshold || alpha > 2.0 + threshold || beta < -1.0 - threshold || beta > 1.0 + threshold)
                throw new Exception("Invalid parameter in Stable distribution");

            // The density is (1/(pi*scale)) times the integral of the characteristic-function
            // kernel over u from 0 to up.
            coeff = 1.0 / Math.PI;
            coeff /=  scale;
            nInt = 32;
            
            low = 0.0;
            double prob = 0.001;
            // Upper cut-off where exp(-u^alpha) falls to prob. For example, alpha = 2 gives
            // sqrt(ln 1000), about 2.63, and alpha = 1 gives about 6.91.
            up = Math.Pow(-Math.Log(prob), 1.0 / alpha);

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
            StableCharacteristic func = new StableCharacteristic(Standardize(x), scale, alpha, beta, threshold);
            Integration.GaussLegendre couprintegrator = new Integration.GaussLegendre(nInt);

            // Two 32-point Gauss-Legendre panels, the first on [0, up/4] and the second on [up/4,
            // up].
            double mid = up / 4.0;
            double discreteIntegral = couprintegrator.Integrate(func, low, mid);
            double couprIntegral = couprintegrator.Integrate(func, mid, up);
            return coeff * (discreteIntegral + couprIntegral);
        }
    }
	
    class StableCharacteristic : Functions.Function
    {
        double z;
        double scale;
        double alpha;
        double beta;
        double threshold;
        double tg;
        double ln;

        double c;
        bool alphaEq1;
        bool betaEq0;

        public StableCharacteristic(double z_, double scale_, double alpha_, double beta_, double threshold_)
        {
			z = z_;
			scale = scale_;
			alpha = alpha_;
			beta = beta_;
			threshold = threshold_;
            tg = Math.Tan(Math.PI / 2.0 * alpha);

            c = -2.0 / Math.PI;
            ln = -c * Math.Log(scale);

            alphaEq1 = alpha.EqualTo(1.0, threshold);
            betaEq0 = beta.EqualTo(0.0, threshold);
        }

        /// <summary>
        /// Kernel exp(-u^alpha)*cos(z*u - beta*u^alpha*Phi(u)). The skew term is skipped when beta
        /// is zero.
        /// </summary>
        public override double Value(double u)
        {
            double par1 = Math.Pow(u, alpha);
            double par2 = Math.Exp(-par1);
            double par3 = z * u;

            if (!betaEq0)
                par3 -= par1 * beta * Phi(u);

            return par2 * Math.Cos(par3);
        }

        double Phi(double u)
        {
            double res;
            // For alpha = 1, Phi depends on u through ln u and on the scale. Otherwise it is the
            // constant tan(pi*alpha/2).
            if (alphaEq1)
                res = c * Math.Log(u) + ln;
            else
                res = tg;
            return res;
        }
    }
}
