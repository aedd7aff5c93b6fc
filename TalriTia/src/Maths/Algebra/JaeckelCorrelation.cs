using System;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// Jaeckel parametric correlation family, same as Exponential with power gamma
    /// </summary>
    public class JaeckelCorrelation : ParametricCorrelation
    {

        private Double eta;
        private Double beta;
        private Double gamma;

        /// <summary>
        /// Instantiates Jaeckel correlation with parameters
        /// </summary>
        /// <param name="p"></param>
        public JaeckelCorrelation(Double[] p)
        {
            if (p.Length < 3)
                throw new Exception("Invalid parameter size in Jaeckel's parametric correlation");

            // eta must belong to [0.0, 1.0]
            // Bounds -> [-1, 1]
            eta = Validate(p[0], -1.0, 1.0);

            // Must belong to [0, +inf), can extend to upper bound 
            beta = Validate(p[1], 0.0, Double.PositiveInfinity);

            // Standard gamma: typically 0.25 < gamma < 1
            gamma = Validate(p[2], 0.0, Double.PositiveInfinity);
        }

        /// <summary>
        /// Jaeckel correlation function
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        protected override Double Correlation(Double t1, Double t2)
        {
            // Distance is measured between t^gamma values, so gamma = 1 reproduces
            // ExponentialCorrelation. Example: eta 0, beta 1, gamma 0.5 and t 1 and 4 give exp(-1)
            // ≈ 0.368. Negative maturities with non-integer gamma give NaN.
            return eta + (1.0 - eta) * Math.Exp(-beta * Math.Abs(Math.Pow(t1, gamma) - Math.Pow(t2, gamma)));
        }
    }
}
