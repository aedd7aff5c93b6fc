/*
 * Closed-form pricing in a CIR++ short-rate model. H, A, B and Denominator build the affine bond
 * price A*exp(-B*r), and Ajam rescales A so the model agrees with the market discount factors PT
 * and PS. ZBC prices a zero-coupon bond call as the difference of two noncentral chi-square
 * probabilities. Optlet turns that call into caplets and floorlets through the bond strike
 * 1/(1+accrual*K), and OldCIRFormulas does the same using model bond prices from P in place of
 * market ones.
 */
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using System;

namespace TalriTia.ClosedForms
{
    public class CIRppFormulas
    {
        #region Auxiliary functions
        /// <summary>
        /// h = sqrt(a^2 + 2*sigma^2), so a = 0.1 and sigma = 0.1 give sqrt(0.03) ≈ 0.1732; since h
        /// &gt;= |a|, a + h &gt;= 0, and Denominator stays at least 2h for tau &gt;= 0.
        /// </summary>
        private static double H(double a, double sigma) { return Math.Sqrt(a * a + 2.0 * sigma * sigma); }
        /// <summary>
        /// Model instantaneous forward rate at t for factor x0, with D = Denominator(t):
        /// (2*a*theta*(e^(h t) - 1) + 4*x0*h^2*e^(h t)/D)/D; at t = 0, D = 2h and the result is
        /// exactly x0.
        /// </summary>
        public static double F(double t, double a, double theta, double sigma, double x0)
        {
            double h_ = H(a, sigma);
            double exp = Math.Exp(h_ * t);
            double denom = Denominator(t, a, h_);
            return (2.0 * a * theta * (exp - 1.0) + 4.0 * x0 * h_ * h_ * exp / denom) / denom;
        }

        public static double B(double T, double S, double a, double sigma)
        {
            double h_ = H(a, sigma);
            double tau = S - T;
            return 2.0 * (Math.Exp(h_ * tau) - 1.0) / Denominator(tau, a, h_);
        }

        public static double Denominator(double tau, double a, double h_)
        {
            return 2.0 * h_ + (a + h_) * (Math.Exp(h_ * tau) - 1.0);
        }

        /// <summary>
        /// The base is raised to 2*a*theta/sigma^2; at tau = 0 the base is 2h/2h = 1 and B is 0, so
        /// a bond maturing at T is worth 1 at T.
        /// </summary>
        public static double A(double T, double S, double a, double theta, double sigma)
        {
            double sigma2 = sigma * sigma;
            double h = H(a, sigma);
            double tau = S - T;
            double power = 2.0 * a * theta / sigma2;
            return Math.Pow(2.0 * h * Math.Exp(0.5 * (a + h) * tau) / Denominator(tau, a, h), power);
        }

        /// <summary>
        /// A(T, S) times the market forward PS/PT divided by the model forward
        /// A(t,S)/A(t,T)*exp(-(B(t,S)-B(t,T))*rt), scaling the model bond by the ratio of market to
        /// model forward prices.
        /// </summary>
        public static double Ajam(double t, double T, double S, double PT, double PS,
            double a, double theta, double sigma, double rt)
        {
            return A(T, S, a, theta, sigma) * (PS / PT) *
                (A(t, T, a, theta, sigma) * Math.Exp(rt * (B(t, S, a, sigma) - B(t, T, a, sigma))))
                / A(t, S, a, theta, sigma);
        }
        #endregion

        #region Zero Coupon Bond option
        /// <summary>
        /// Calculation of Zero Coupon Bond Call
        /// </summary>
        public static double ZBC(double t, double T, double PT, double PS, double K,
            double AbarTS, double BTS, double a, double theta, double sigma,
            double rt, bool chiSquareApprox)
        {
            double sigma2 = sigma * sigma;
            double h = H(a, sigma);
            double e1 = Math.Exp(h * (T - t));
            double c = 2.0 * h / (sigma2 * (e1 - 1.0));
            double d1 = (a + h) / sigma2;
            // psi is the rate at T at which the bond AbarTS*exp(-BTS*r) is worth exactly K; the
            // call pays only below it, and the chi-square arguments scale psi by c + d1 + BTS and
            // c + d1.
            double psi = Math.Log(AbarTS / K) / BTS;
            double power = 4.0 * a * theta / sigma2;
            double mu_1 = 2.0 * c * c * rt * e1 / (c + d1 + BTS);
            double val1 = new NonCentralChiSquareDistribution(power, mu_1, chiSquareApprox, 100, 1e-8).Cumulative(2.0 * psi * (c + d1 + BTS));
            double mu_2 = 2.0 * c * c * rt * e1 / (c + d1);
            double val2 = new NonCentralChiSquareDistribution(power, mu_2, chiSquareApprox, 100, 1e-8).Cumulative(2.0 * psi * (c + d1));
            return PS * val1 - K * PT * val2;
        }

        public static double ZBC(double t, double T, double S, double PT, double PS,
            double K, double a, double theta, double sigma, double rt, bool chiSquareApprox)
        {
            double BTS = B(T, S, a, sigma);
            double AbarTS = Ajam(t, T, S, PT, PS, a, theta, sigma, rt);
            return ZBC(t, T, PT, PS, K, AbarTS, BTS, a, theta, sigma, rt, chiSquareApprox);
        }

        #endregion

        #region Calculation of Caplets/Floorlets
        /// <summary>
        /// see Caplet and Corresponding Put Option 
        /// </summary>
        /// <param name="x0">Short-rate factor at time t</param>
        public static double Optlet(double t, double T, double S, double PT, double PS,
            double accrual, double K, bool isCaplet, double a, double theta, double sigma,
            double x0, bool chiSquareApprox)
        {
            // A caplet on K pays like (1 + accrual*K) puts on the S-bond struck at 1/(1 +
            // accrual*K), e.g. accrual 0.5, K 0.04 gives newK ≈ 0.9804 and scale 1.02.
            double newK = 1.0 / (1.0 + accrual * K);
            double zbPrice = ZBC(t, T, S, PT, PS, newK, a, theta, sigma, x0, chiSquareApprox);
            // Put-call parity, put = call - PS + newK*PT, converts the call for caplets; floorlets
            // keep the bond call.
            if (isCaplet)
                zbPrice += -PS + newK * PT;
            return (1.0 + accrual * K) * zbPrice;
        }
        #endregion
    }

    public class OldCIRFormulas
    {
        public static double P(double T, double S, double a, double theta, double sigma, double rT)
        {
            return CIRppFormulas.A(T, S, a, theta, sigma) * Math.Exp(-CIRppFormulas.B(T, S, a, sigma) * rT);
        }

        public static double ZBC(double t, double T, double S, double K,
            double a, double theta, double sigma, double rt, bool chiSquareApprox)
        {
            double PT = P(t, T, a, theta, sigma, rt);
            double PS = P(t, S, a, theta, sigma, rt);
            double BTS = CIRppFormulas.B(T, S, a, sigma);
            double AbarTS = CIRppFormulas.A(T, S, a, theta, sigma);
            return CIRppFormulas.ZBC(t, T, PT, PS, K, AbarTS, BTS, a, theta, sigma, rt, chiSquareApprox);
        }

        public static double Caplet(double t, double T, double S, double accrual, double K,
            double a, double theta, double sigma, double rt, bool chiSquareApprox)
        {
            double newK = 1.0 / (1.0 + accrual * K);
            double zb_price = ZBC(t, T, S, newK, a, theta, sigma, rt, chiSquareApprox);
            zb_price += -P(t, S, a, theta, sigma, rt) + newK * P(t, T, a, theta, sigma, rt);
            return (1.0 + accrual * K) * zb_price;
        }
    }
}
