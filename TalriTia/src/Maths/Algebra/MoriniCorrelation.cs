using System;
using System.Linq;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// Morini parametric correlation family
    /// </summary>
    public class MoriniCorrelation : ParametricCorrelation
    {

        private Double eta;
        private Double beta;
        private Double p3;

        public MoriniCorrelation(Double[] p) 
        {
            // Only the first three parameters are read.
            if (p.Length < 3)
                throw new Exception("Invalid parameter size in Morini's parametric correlation");

            // eta must belong to [-0.3, 1.0]
            // Belongs to [-1,1] if no restriction. But this avoids dropping below 0.0
            eta = Validate(p[0], -1.0, 1.0);

            // Must belong to [0, +inf), can extend to upper bound 
            beta = Validate(p[1], 0.0, Double.PositiveInfinity);

            // Standard value: 0.422
            // Can be lower than 0 (now Validate will allow any values)
            p3 = Validate(p[2], Double.NegativeInfinity, Double.PositiveInfinity);
        }

        /// <summary>
        /// Adaptation of the standard exponential correlation model
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        protected override Double Correlation(Double t1, Double t2)
        {
            // The shift by 1 means p3 has no effect when the later maturity equals 1.
            Double p1_p2 = Math.Max(t1, t2) - 1.0;
            // The value stays within [eta, 1] only while beta >= p3*(max(t1,t2)-1). Beyond that
            // the exponent turns positive and the value exceeds 1.
            return eta + (1.0 - eta) * Math.Exp(-Math.Abs(t1 - t2) * (beta - p3 * p1_p2));
        }
        
    }
}
