/*
 * Heston characteristic function and the integrands for pricing options from it.
 * HestonCharacteristic reads five parameters from p and solves the Riccati equations in closed
 * form, returning log psi(u) = M + N. HestonIntegrand reads those values back through Parameters
 * and InfinityScale. It then evaluates the F1 integrand at argument 1 + i*u or the F2 integrand at
 * i*u, either directly or after mapping u onto [0, 1]. CalculateLimits supplies f0, the value used
 * where the integrand's sin(...)/u form is singular.
 */
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using System;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Returns log of Heston characteristic function.
    /// </summary>
    public class HestonCharacteristic : Characteristic
    {
        private double sigma, kappa, theta, gamma, rho, intPhi, s2, g2;
        public HestonCharacteristic(double maturity_, double[] p,
            double intPhi_ = 0.0) : base(maturity_)
        {
            if (p.Length != 5)
                throw new System.Exception("Incorrect parameter size for Heston++");
            sigma = p[0]; // vol of variance
            rho = p[1]; // correlation between spot and vol
            theta = p[2]; // long variance
            kappa = p[3]; // mean reversion speed
            gamma = p[4]; // initial variance
            s2 = Math.Pow(sigma, 2.0);
            g2 = Math.Pow(gamma, 2.0);
            intPhi = intPhi_;
        }

        // Implements the Riccati solutions N and M to the Heston ODE.
        public override complex Log(complex u)
        {
            complex N, M;
            SolveRicatti(u, out N, out M);
            return M + N;
        }

        /// <summary>
        /// det is the square root of the discriminant coeff^2 - 4*coeff2*coeff3. Worked check: at u
        /// = 0 and u = 1, coeff3 is 0, so for positive real coeff det = coeff, x_minus = 0, g = 0,
        /// N = 0 and log(denom/(1 - g)) = log(1), making Log(u) = 0 at both points.
        /// </summary>
        public void SolveRicatti(complex u, out complex N, out complex M)
        {
            // Broadie-Kaya parameters
            complex coeff = kappa - sigma * gamma * rho * u;
            double coeff2 = -0.5 * g2;
            complex coeff3 = -0.5 * s2 * (u * u - u);
            complex det = complex.Sqrt(complex.Square(coeff) - 4.0 * coeff3 * coeff2);
            // With Re(det) >= 0, exp_term = exp(-maturity*det) has modulus at most 1, so it stays
            // bounded however long the maturity.
            if (det.R() < 0.0)
                det = -det; // choose the root d such that its real part is positive.
            complex x_minus = coeff - det;
            complex g = x_minus / (coeff + det);
            // g2 = gamma^2 divides here and in M, so gamma must be nonzero.
            complex g1 = x_minus / g2;
            complex exp_term = complex.Exp(-maturity * det);  // exp(-d*T)
            complex denom = 1.0 - g * exp_term;
            complex numer = (1.0 - exp_term) / denom;
            N = g1 * numer;
            M = kappa * theta / g2 * (x_minus * maturity -
                2.0 * complex.Log(denom / (1.0 - g))); // stable for greater maturities.
            // Adds 0.5*sigma^2*(u^2 - u)*intPhi, a term that also vanishes at u = 0 and u = 1.
            M += -coeff3 * intPhi;
        }

        // Returns the required integration limit b
        public override double InfinityScale()
        {
            // Scale cInf for the integration variable; it is zero when sigma is 0 or |rho| = 1,
            // and HestonIntegrand rejects values below 1e-13.
            return sigma / gamma * Math.Sqrt(1.0 - Math.Pow(rho, 2.0))
                    * (kappa * theta * maturity + 1.0);
        }

        /// <summary>
        /// Outputs come in the order sigma, kappa, theta, gamma, rho, intPhi; HestonIntegrand
        /// stores the fourth as nu.
        /// </summary>
        public void Parameters(out double s, out double k,
            out double t, out double n, out double r, out double iPhi)
        {
            s = sigma;
            k = kappa;
            t = theta;
            n = gamma;
            r = rho;
            iPhi = intPhi;
        }

        public override Function Integrand(bool isF1, bool useJaeckel, double logMoneyness)
        {
            return new HestonIntegrand(isF1, this, useJaeckel, maturity, logMoneyness);
        }
    }

    /// <summary>
    /// Integrands for the Heston integral.
    /// </summary>
    /// <remarks>
    /// Do not use this directly...use HestonFormula.
    /// </remarks>
    public class HestonIntegrand : Function
    {
        private HestonCharacteristic psi;
        private bool isF1, useJaeckel;
        private double sigma, kappa, theta, nu, rho, intPhi;
        private double maturity, a, b, logMoneyness, f0, cInf;

        /// <param name="isF1_">F1 if true, else F2</param>
        /// <param name="psi_">Characteristic object to use</param>
        /// <param name="jaeckel">Use the Jaeckel substitution if true</param>
        /// <param name="logMoneyness_">Logarithmic moneyness: log(K/F)</param>
        public HestonIntegrand(bool isF1_, HestonCharacteristic psi_,
                               bool jaeckel, double maturity_, double logMoneyness_)
        {
            isF1 = isF1_;
            psi = psi_;
            useJaeckel = jaeckel;
            maturity = maturity_;
            logMoneyness = logMoneyness_;

            // get parameters
            psi.Parameters(out sigma, out kappa, out theta, out nu, out rho, out intPhi);

            // coefficient of 'u' in characteristic function
            if (isF1){a = 1.0; b = 1.0;}
            else { a = 0.0; b = 1.0; }

            // upper end of integration
            cInf = psi.InfinityScale();
            if (cInf < 1e-13)
                throw new System.Exception("Invalid parameters in Heston function");
            CalculateLimits();
        }

        // Evaluates the integrand
        public override double Value(double x)
        {
            const double tol = 1e-13;
            if (useJaeckel)
            {
                double y;
                // Substitution x = exp(-cInf*u) maps u in [0, inf) onto (0, 1]; because du =
                // -dx/(cInf*x), the integrand is divided by x and cInf. x = 1 is u = 0, where f0
                // replaces sin(...)/u, and x = 0 is u = infinity, taken as 0.
                if (x.EqualTo(0.0, tol))
                    y = 0.0;
                else if (x.EqualTo(1.0, tol))
                    y = f0;
                else
                {
                    if (x < -tol || x > 1.0 + tol)
                        throw new System.Exception("Invalid bound in Heston function");
                    double u = -Math.Log(x) / cInf;
                    complex value = psi.Log(new complex(a, b * u));
                    y = Math.Exp(value.R()) * Math.Sin(value.I() - u * logMoneyness);
                    y /= u;
                    y /= x;
                }
                return y / cInf;
            }
            else
            {
                // Without substitution the integral starts at u = 0, where sin(...)/u is replaced
                // by f0.
                if (x.EqualTo(0.0, tol))
                    return f0;
                complex value = psi.Log(new complex(a, b * x));
                return Math.Exp(value.R()) * Math.Sin(value.I() - x * logMoneyness) / x;
            }
        }

        /// <summary>
        /// beta is coeff from SolveRicatti taken at u = 1 for F1 (kappa - rho*sigma*nu) or u = 0
        /// for F2 (kappa); aTerm and bTerm carry sign e1, feeding f0 = -logMoneyness +
        /// sigma^2*(aTerm + bTerm + 0.5*e1*intPhi).
        /// </summary>
        private void CalculateLimits()
        {
            double aTerm, bTerm, e1;
            if (isF1)
            {
                // this follows from subtracting any existing rho*nu*u*i terms
                double beta = kappa - rho * sigma * nu; 
                double mTb2 = beta * maturity;
                // When beta*maturity is within 0.0001 of zero, series limits replace the ratios:
                // (exp(-m)+m-1)/beta^2 -> T^2/2 and (1-exp(-m))/beta -> T, giving
                // 0.25*kappa*theta*T^2 and 0.5*T; F2 uses the same with opposite sign.
                if (mTb2.EqualTo(0.0, 0.0001))
                {
                    aTerm = 0.25 * kappa * theta * Math.Pow(maturity, 2.0);
                    bTerm = 0.5 * maturity;
                }
                else
                {
                    double expmTb = Math.Exp(-mTb2);
                    aTerm = 0.5 * kappa * theta * (expmTb + mTb2 - 1.0) / Math.Pow(beta, 2.0);
                    bTerm = 0.5 * (1.0 - expmTb) / beta;
                }
                e1 = 1.0;
            }
            else
            {
                double beta = kappa;
                double mTb2 = beta * maturity;
                if (mTb2.EqualTo(0.0, 0.0001))
                {
                    aTerm = -0.25 * kappa * theta * Math.Pow(maturity, 2.0);
                    bTerm = -0.5 * maturity;
                }
                else
                {
                    double expmTb = Math.Exp(-mTb2);
                    aTerm = -0.5 * kappa * theta * (expmTb + mTb2 - 1.0) / Math.Pow(beta, 2.0);
                    bTerm = -0.5 * (1.0 - expmTb) / beta;
                }
                e1 = -1.0;
            }
            f0 = -logMoneyness + Math.Pow(sigma, 2.0) * (aTerm + bTerm + 0.5 * e1 * intPhi);
        }
    }
}
