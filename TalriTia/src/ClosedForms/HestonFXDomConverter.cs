using TalriTia.Maths;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Converter for the domestic currency characteristic function.
    /// </summary>
    public class HestonFXDomConverter : HestonConverter
    {
        // constants in the ODE
        private double lambdad, etad2, gamma2, kappa2, rho2, sigma2, at;

        // 3. sigma2,kappa2 used extra, LambdaD fixed by market conditions, EtaD2 implied.
        public HestonFXDomConverter(double[] parameters_, double T0_, double T1_) : base(parameters_, T0_, T1_)
        {
            // Eight parameters: indices 0 to 5 are read here, and 6 and 7 in GetThetaNu.
            if (parameters.Length != 8)
                throw new System.Exception("Wrong number of parameters in HestonFXDomConverter");
            lambdad = parameters[0];
            etad2 = parameters[1];
            gamma2 = parameters[2]; // FX volatility
            kappa2 = parameters[3]; // FX mean reversion
            rho2 = parameters[4]; // correlation between FX and interest rate
            sigma2 = parameters[5];
            at = 0.5 * gamma2 * gamma2;
        }

        public override void Convert(double tau, complex u, out double a, out double BR, out double BI, out double CR, out double CI)
        {
            double uR = u.R();
            double uI = u.I();
            a = at;
            double qt = etad2 * B(T0 - tau, T1, lambdad);
            double c = sigma2 - qt;
            // c is used unsquared in BR and BI before it becomes c²/2 below. Unlike the foreign
            // converter, only qt stands outside the u term in BR.
            BR = -kappa2 + rho2 * gamma2 * (qt + uR * c);
            BI = rho2 * gamma2 * uI * c;
            c *= 0.5 * c; // 1/2 omitted above
            // Real and imaginary parts of (c²/2)(u² - u), split as in the foreign converter.
            CR = c * (uR * uR - uI * uI - uR);
            CI = c * (2.0 * uR * uI - uI);
        }

        public override void GetThetaNu(ref double theta, ref double nu)
        {
            // long-term variance & diffusion coefficient
            theta = parameters[6];
            nu = parameters[7]; // vol of vol
        }
    }
}
