using System;
using System.Linq;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// Parametric correlation model with exponential decay and adjustment based on t_max
    /// https://www.risk.net/derivatives/1528801/ice-analytics-and-hypothetical-curve-construction?source=sec_coll-92
    /// Takes into account the raising seasonality and volatility through the proxy t_max (largest maturity)
    /// </summary>
    public class TMaxCorrelation : ParametricCorrelation
    {
        
        private Double x;
        private Double y;
        private Double tMax;

        /// <summary>
        /// Instantiates TMax correlation with parameters
        /// </summary>
        /// <param name="p"></param>
        public TMaxCorrelation(Double[] p) 
        {
            // Entries beyond the first two are ignored.
            if (p.Length < 2)
                throw new Exception("Invalid parameter size in TMax parametric correlation");

            // Must belong to [0,0.25]
            x = Validate(p[0], 0.0, 0.25);
            y = Validate(p[1], 0.0, 0.25);
        }

        /// <summary>
        /// Adds the time-varying calculation on top of the doublet correlation function
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override Double[][] CorrelationMatrix(Double[] t)
        {
            // tMax must be set before base.CorrelationMatrix calls Correlation, which divides by
            // it. It stays on the instance until the next call.
            tMax = t.Max();

            return base.CorrelationMatrix(t);
        }

        /// <summary>
        /// Adjusted Exponential correlation
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        protected override Double Correlation(Double t1, Double t2)
        {
            // The decay rate runs from x+y when t1+t2 is 0 down to x when the mean maturity
            // reaches tMax. Example: x = y = 0.1, tMax = 10, t1 = 1 and t2 = 3 give rate 0.18 and
            // exp(-0.36) ≈ 0.698.
            return Math.Exp(-Math.Abs(t1 - t2) * (x + y * (1.0 - (t1 + t2) / (2.0 * tMax))));
        }
    }
}
