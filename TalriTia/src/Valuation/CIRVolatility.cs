/*
 * Holds the CIR parameters and supplies the affine bond-price terms B and ReducedA that the CIR
 * index and payoff classes use. It delegates the formulas to CIRppFormulas.
 */
using System;
using TalriTia.Market;
using TalriTia.Trades;
using Math = System.Math;


namespace TalriTia.Valuation {

    public class CIRVolatility : SRVolatility {
        //data members
        private double a, theta, sigma, x0;
        private double sigma2, h, dof;

        //constructors
        public CIRVolatility (CIRParameters parameters) {
            a = parameters.A;
            theta = parameters.Theta;
            sigma = parameters.Sigma;
            x0 = parameters.X0;

            sigma2 = sigma * sigma;
            h = Math.Sqrt(a * a + 2 * sigma2);
            // 4*a*theta/sigma^2 is the degrees of freedom of the noncentral chi-square law of the
            // CIR rate; h is the square-root constant of the CIR bond formulas.
            dof = 4 * a * theta / sigma2;
        }

        public double B (double t, double T) {
            return ClosedForms.CIRppFormulas.B(t, T, a, sigma);
        }

        public double ReducedA (double t, double T) {
            double A1 = ClosedForms.CIRppFormulas.A(t, T, a, theta, sigma);
            double A2 = ClosedForms.CIRppFormulas.A(0, t, a, theta, sigma);
            double A3 = ClosedForms.CIRppFormulas.A(0, T, a, theta, sigma);

            // The log A-ratio and the x0 term remove the model's own zero-curve part, so callers
            // can add the market log discount ratio. The last term subtracts B(t,T) times F at t.
            return Math.Log(A1 * A2 / A3) +
                x0 * (ClosedForms.CIRppFormulas.B(0, T, a, sigma) - ClosedForms.CIRppFormulas.B(0, t, a, sigma)) -
                ClosedForms.CIRppFormulas.B(t, T, a, sigma) * ClosedForms.CIRppFormulas.F(t, a, theta, sigma, x0);
        }

        public double A () { return a; }
        public double Theta () { return theta; }
        public double Sigma () { return sigma; }
        public double X0 () { return x0; }
    }

}
