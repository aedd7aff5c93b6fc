/*
 * Models dividends as a proportional scaling of spot. At each fixing time, the coefficient is one
 * minus the capitalized dividends divided by the dividend-free forward. ScaleSpot multiplies spot
 * values by the coefficient in force at time t. SetTimes builds the coefficients and must run
 * before ScaleSpot.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Market
{
    public class ProportionalDividend : Dividend
    {
        public ProportionalDividend(DividendFlow[] divFlow, double repo_, double S0_) : base(divFlow, repo_)
        {
            S0 = S0_;
        }

        public override void ScaleSpot(ref double[] S, double t)
        {
            double coeff = Coefficient(t);
            for (int i = 0; i < S.Length; ++i)
            {
                S[i] *= coeff;
            }
        }

        private void Bootstrap()
        {
            int n = tFix.Length;
            coeff = new double[n];
            for (int i = 0; i < n; ++i)
            {
                double t = tFix[i];
                // z is the dividend-free forward with repo: for S0 100, repo 0 and P 0.98 it is
                // about 102.04. Dividends of 2 then give a coefficient of about 0.9804.
                double z = S0 * Math.Exp(-repo * t) / discCurve.P(t);
                double defunded = Capitalize(t);
                coeff[i] = (z - defunded) / z;
            }
        }

        private double Coefficient(double t)
        {
            // Times before the first fixing, less an epsilon, are unscaled. Times from the last
            // fixing onward, less an epsilon, use the last coefficient. Times in between use the
            // coefficient of the latest fixing at or before t.
            if (t < tFix[0] - timeEpsilon)
                return 1.0;
            else if (t > tFix.Back() - timeEpsilon)
                return coeff.Back();
            else
            {
                int i = Math.Max(tFix.UpperBound(t) - 1, 0);
                return coeff[i];
            }
        }

        public override void SetTimes(Date valDate, out double[] tFix_, out double[] tPay_)
        {
            base.SetTimes(valDate, out tFix_, out tPay_);
            Bootstrap();
        }

        double S0;
        double[] coeff;
    }
}
