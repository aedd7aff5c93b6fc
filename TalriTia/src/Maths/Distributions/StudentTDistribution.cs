/*
 * Gives a Student-type distribution with location, scale and shape nu. The density is c(1 + y²)^-p
 * with p = (nu + 1)/2, and the constant is built from the gamma function. The cumulative uses
 * BetaFunction.Incomplete at v = 1/(1 + y²). The inverse is the base class's Newton iteration, set
 * in the constructor, which starts at location and calls back into these closed-form Density and
 * Cumulative overrides.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Student's t-distribution
    /// </summary>
    public class StudentTDistribution : Distribution
    {
        private readonly double nu;             // degrees of freedom
        private readonly double threshold;
        private readonly double p;
        private readonly double c;
        private readonly double halfNu;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">location parameter</param>
        /// <param name="scale_">Scale parameter</param>
        /// <param name="nu_">degrees of freedom</param>
        public StudentTDistribution(double location_, double scale_, double nu_)
        {
            location = location_;
            scale = scale_;
            nu = nu_;
            threshold = 1e-8;

            // Only nu is validated here.
            if (nu < threshold)
            {
                throw new Exception("Invalid parameter in Student's t-distribution");
            }

            // p and halfNu are cached, since both the density exponent and the beta-function
            // arguments reuse them on every call.
            p = 0.5 * (nu + 1);
            halfNu = 0.5 * nu;

            double numerator = Math.Exp(GammaFunction.Log(p));
            double denominator = Math.Exp(GammaFunction.Log(halfNu));
            // c combines the gamma-function ratio, 1/sqrt(π) and 1/scale, so Density needs a
            // single power per call.
            c = numerator / denominator / Math.Sqrt(Math.PI) / scale;

            SetInversionNewton(100, 1e-9);
        }

        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">argument</param>
        /// <returns></returns>
        public override double Density(double x)
        {
            double y = Standardize(x);
            return c * Math.Pow(1 + y * y, -p);
        }

        /// <summary>
        /// Cumulative function
        /// </summary>
        /// <param name="x">argument</param>
        /// <returns></returns>
        public override double Cumulative(double x)
        {
            double y = Standardize(x);
            // v depends only on y², so y and -y produce the same tail term; the sign s then places
            // them on opposite sides of 0.5 by the same distance.
            double v = 1 / (1 + y * y);
            double s = (y > 0) ? 1 : -1;
            double i = 0.5 * s * (1 - BetaFunction.Incomplete(v, halfNu, 0.5, 1e-16, 100));
            return 0.5 + i;
        }
    }
}
