using TalriTia.Maths;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Converter for the foreign currency characteristic function.
    /// </summary>
    public class HestonFXForConverter : HestonConverter
    {
        // constants in the ODE
        private double lambdad, lambdaf, etad1, etaf, gamma1, kappa1, rho1, sigma1, at;

        // 0. sigma1,kappa1,...,rho1 used as constants, LambdaD and LambdaF fixed by market conditions.
        public HestonFXForConverter(double[] parameters_, double T0_, double T1_) : base(parameters_, T0_, T1_)
        {
            // Ten parameters: indices 0 to 7 are read here, and 8 and 9 in GetThetaNu.
            if (parameters.Length != 10)
                throw new System.Exception("Wrong number of parameters in HestonFXForConverter");
            lambdad = parameters[0]; // [-] from zero curve implied - mean reversion/spring force
            lambdaf = parameters[1]; // [-] from zero curve implied
            etad1 = parameters[2]; // strength of interest rate volatility
            etaf = parameters[3]; // strength of interest rate volatility
            gamma1 = parameters[4]; // FX volatility
            kappa1 = parameters[5]; // FX mean reversion
            rho1 = parameters[6]; // correlation between FX and interest rate
            sigma1 = parameters[7];
            at = 0.5 * gamma1 * gamma1;
        }

        public override void Convert(double tau, complex u, out double a, out double BR, out double BI, out double CR, out double CI)
        {
            double uR = u.R();
            double uI = u.I();
            a = at;
            // tau counts back from T0, so B runs from T0 - tau to T1.
            double qt = etad1 * B(T0 - tau, T1, lambdad);
            double b1 = sigma1 - qt + etaf * B(T0 - tau, T1, lambdaf);
            // BR and BI use b1 before it is squared, so they must come before the squaring below.
            BR = -kappa1 + rho1 * gamma1 * (-sigma1 + qt + uR * b1);
            BI = rho1 * gamma1 * uI * b1;
            b1 *= 0.5 * b1; // 1/2 omitted above.
            // These are the real and imaginary parts of (b1²/2)(u² - u). u² - u has real part uR²
            // - uI² - uR and imaginary part 2uR·uI - uI.
            CR = b1 * (uR * uR - uI * uI - uR);
            CI = b1 * (2.0 * uR * uI - uI);
        }

        public override void GetThetaNu(ref double theta, ref double nu)
        {
            // long-term variance & diffusion coefficient
            theta = parameters[8];
            nu = parameters[9]; // vol of vol
        }
    }
}
