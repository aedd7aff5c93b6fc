using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using System;

namespace TalriTia.ClosedForms
{
    public class VasicekFormula
    {
        private class DoubleEventIntegrand : Function
        {
            private double np2, rho, sqrtmRho2;
            public DoubleEventIntegrand(double p2, double rho_)
            {
                rho = rho_;
                np2 = NormalFunction.CumulativeInverse(p2);
                sqrtmRho2 = Math.Sqrt(1.0 - Math.Pow(rho, 2.0));
            }
            public override double Value(double x)
            {
                // The probability that the second normal lies below Φ⁻¹(p2) given the first equals
                // x, times the unnormalised normal density. |rho| must be below 1.
                double numerator = NormalFunction.Cumulative((np2 - rho * x) / sqrtmRho2);
                return numerator * Math.Exp(-Math.Pow(x, 2.0) / 2.0);
            }
        }

        // Calculate the probability that both x1 and x2 crysis within its density
        // Both x1 and x2 are standard normally distributed while they have a joint
        // multivariarte normal distribution. p1 and p2 are prob of default.
        public static double DoubleEvent(double corrFactor, double pd1, double pd2)
        {
            // The correlation used is corrFactor squared; for example 0.5 gives 0.25.
            double rho = Math.Pow(corrFactor, 2.0);
            Function integrand = new DoubleEventIntegrand(pd2, rho);
            var integrator = new GaussLegendre(512); 
            // Cutting at -7 drops normal mass of about 1e-12. pd1 and pd2 must lie strictly
            // between 0 and 1.
            double lower = -7.0;
            double upper = NormalFunction.CumulativeInverse(pd1);
            return integrator.Integrate(integrand, lower, upper) / Math.Sqrt(2.0 * Math.PI);
        }
    }
}
