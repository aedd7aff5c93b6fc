/*
 * Gives the generalized Pareto distribution with location, scale and shape xi, supported from
 * location upward. The constructor picks one of three closed-form regimes from the sign of xi,
 * with a 1e-8 band treated as the exponential limit, and caches 1/xi for the other two. In the
 * negative regime the support also ends at y = -1/xi. Density and cumulative branch on the stored
 * regime. The inverse uses one power formula for both nonzero regimes and a logarithm for the
 * exponential one, and it refuses probabilities within 1e-8 of 0 or 1.
 */
using System;
using TalriTia.Maths;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Generalized Pareto Distribution
    /// </summary>
    public class ParetoDistribution : Distribution
    {
        /// <summary>
        /// Pareto is xi &gt; 1e-8, Negative is xi &lt; -1e-8, and Exponential is everything in
        /// between.
        /// </summary>
        private enum ParetoType
        {
            Pareto,
            Exponential,
            Negative
        };

        private readonly double threshold;
        private readonly double xi;                  // distribution parameter
        /// <summary>
        /// Left at zero in the Exponential regime, where no branch reads it.
        /// </summary>
        private double oneOverXi;         
        readonly ParetoType type;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">location parameter</param>
        /// <param name="scale_">scale parameter</param>
        /// <param name="xi_">xi parameter</param>
        public ParetoDistribution(double location_, double scale_, double xi_)
        {
            location = location_;
            scale = scale_;
            xi = xi_;
            threshold = 1e-8;

            if (scale < threshold)
            {
                throw new Exception("Invalid parameter in Pareto distribution");
            }
            if (xi > threshold)
            {
                type = ParetoType.Pareto;
            }
            else if (xi < -threshold) 
            {
                type = ParetoType.Negative;
            }
            else
            {
                type = ParetoType.Exponential;
            }
            if (type != ParetoType.Exponential)
            {
                oneOverXi = 1 / xi;
            }
        }

        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">argument</param>
        /// <returns></returns>
        public override double Density(double x)
        {
            double y = Standardize(x);
            if (type == ParetoType.Pareto)
            {
                if (y < 0)
                {
                    return 0;
                }
                // Example: xi 0.5, scale 1 and y = 2 give (1 + 1)^-3 = 0.125.
                return Math.Pow(1 + xi * y, -oneOverXi - 1) / scale;
            }
            else if (type == ParetoType.Negative)
            {
                if (y < 0)
                {
                    return 0;
                }
                // A negative xi puts an upper end on the support at y = -1/xi; for xi = -0.5, any
                // y above 2 has zero density.
                if (y > -oneOverXi)
                {
                    return 0;
                }
                return Math.Pow(1 + xi * y, -oneOverXi - 1) / scale;
            }
            else  // type == ParetoType.Exponential
            { 
                if (y < 0)
                {
                    return 0;
                }
                // Limit of the power form as xi tends to 0: an exponential with rate 1 in
                // standardized units.
                return Math.Exp(-y) / scale;
            }
        }

        /// <summary>
        /// Cumulative function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Cumulative(double x)
        {
            double y = Standardize(x);
            if (type == ParetoType.Pareto)
            {
                if (y < 0)
                {
                    return 0;
                }
                // Example: xi 0.5 and y = 2 give 1 - 2^-2 = 0.75.
                return 1 - Math.Pow(1 + xi * y, -oneOverXi);
            }
            else if (type == ParetoType.Negative)
            {
                if (y < 0)
                {
                    return 0;
                }
                if (y > -oneOverXi)
                {
                    // Beyond the upper end all mass has been passed, so the value is exactly 1.
                    return 1;
                }
                return 1 - Math.Pow(1 + xi * y, -oneOverXi);
            }
            else  // type == ParetoType.Exponential
            {
                if (y < 0)
                {
                    return 0;
                }
                return 1 - Math.Exp(-y);
            }
        }

        /// <summary>
        /// Inverse cumulative function
        /// </summary>
        /// <param name="y">value whose inverse is required</param>
        /// <returns></returns>
        public override double CumulativeInverse(double y)
        {
            if (DoubleExtension.EqualTo(y, 0, threshold) || DoubleExtension.EqualTo(y, 1, threshold))
            {
                throw new Exception("Cannot calculate inverse cumulative in Pareto distribution");
            }

            if (type == ParetoType.Pareto || type == ParetoType.Negative)
            {
                // Example: y = 0.75 and xi 0.5 give 0.25^-0.5 - 1 = 1, times 1/xi = 2, so x =
                // location + 2 * scale, which matches the cumulative example above.
                return location + scale * oneOverXi * (Math.Pow(1 - y, -xi) - 1);
            }
            // Exponential quantile: y = 1 - e^-1 gives location + scale.
            return location - scale * Math.Log(1 - y);
        }
    }
}
