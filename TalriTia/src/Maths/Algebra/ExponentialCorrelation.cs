using System;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// Exponential parametric correlation
    /// </summary>
    public class ExponentialCorrelation : ParametricCorrelation
    {
        private Double eta;
        private Double beta;

        /// <summary>
        /// Instantiates Exponential correlation with parameters
        /// </summary>
        /// <param name="p"></param>
        public ExponentialCorrelation(Double[] p)
        {
            if (p.Length < 2)
                throw new Exception("Invalid parameter size in Exponential parametric correlation");

            // eta must belong to [0.0, 1.0]
            // Restriction modified to: [-1,1] (works for full range of parameter)
            eta = Validate(p[0], -1.0, 1.0);

            // Must belong to [0, +inf), can extend to upper bound 
            beta = Validate(p[1], 0.0, Double.PositiveInfinity);
        }

        /// <summary>
        /// Applies standard Exponential correlation
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        protected override Double Correlation(Double t1, Double t2)
        {
            // This equals 1 at zero distance and tends to eta as |t1-t2| grows, and beta = 0 gives
            // 1 everywhere. Example: eta 0.2, beta 0.5 and distance 2 give 0.2 + 0.8*exp(-1) ≈
            // 0.494.
            return eta + (1.0 - eta) * Math.Exp(-beta * Math.Abs(t1 - t2));
        }
        
    }
}
