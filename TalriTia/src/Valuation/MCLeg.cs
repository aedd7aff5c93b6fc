/*
 * Wraps one leg for Monte Carlo pricing. Construction turns the leg's unpaid cash flows into model
 * payoffs with fixing and payment year fractions and a per-flow factor of sign times notional
 * times accrual, and builds FX converters when the leg or its principal is in another currency
 * than the trade. SetTimeGrid has to pass the simulation grid to the payoffs before paths are
 * evaluated; CalculateCashFlows then gives one amount per payoff for the current path. The
 * accessors return the internal arrays themselves.
 */
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    public class MCLeg
    {
        // Principal payment
        private bool includeFinalPayment;
        private bool convertFinalPayment;
        private double denomination;
        private double finalPayment;
        private double lastCoupon;

        private double[] tFix;
        private double[] tPay;
        private double[] accrual;
        private double[] notional;
        private double[] sign;
        private double[] norm;
        private bool[] isSnowball;

        private ModelPayoff[] payoff;
        private int nCashFlows;

        private bool convertCashFlows;
        private MCFXConverter cashFlowConverter;
        private MCFXConverter finalPaymentConverter;

        public MCLeg(string tradeCcy, Leg leg, Model model, Date pricingDate, CashFlow[] effCashFlows)
        {
            // Capital protection
            denomination = leg.Notional;
            double cap;
            if (leg.IncludePrincipal)
            {
                PrincipalPayment finalPmt = leg.PrincipalPayment;
                finalPayment = finalPmt.Amount;
                includeFinalPayment = true;
                convertFinalPayment = finalPmt.Currency != tradeCcy;
            }
            else
            {
                includeFinalPayment = false;
                convertFinalPayment = false;
            }
            if (convertFinalPayment)
            {
                // The principal converter uses the pay date of the last unpaid cash flow, so this
                // needs at least one such flow.
                finalPaymentConverter = new MCFXConverter(model, leg.PrincipalFXConverter(), effCashFlows.Back().Pay, pricingDate);
            }

            // Final coupons
            int idxFloor = 0;
            cap = 0.0;
            if (idxFloor != 0)
            {
                SetLastCoupon(cap / 100.0);
            }
            else
            {
                SetLastCoupon(0.0);
            }

            // Cash flows
            payoff = model.SetPayoffs(leg, effCashFlows, pricingDate);
            // Array sizes follow the payoffs returned by the model, and every per-flow array
            // shares this index.
            nCashFlows = payoff.Length;
            tFix = new double[nCashFlows];
            tPay = new double[nCashFlows];
            accrual = new double[nCashFlows];
            notional = new double[nCashFlows];
            sign = new double[nCashFlows];
            norm = new double[nCashFlows];
            isSnowball = new bool[nCashFlows];
            ModelDayCounter dayCounter = new ModelDayCounter();
            for (int i = 0; i < nCashFlows; i++)
            {
                CashFlow cf = payoff[i].CashFlow();
                tFix[i] = dayCounter.YearFraction(pricingDate, cf.Fixing);
                tPay[i] = dayCounter.YearFraction(pricingDate, cf.Pay);
                accrual[i] = cf.Acc;
                notional[i] = cf.Notional;
                sign[i] = cf.Sign();
                // With sign -1, notional 1,000,000 and accrual 0.25, norm is -250,000, so a rate
                // of 0.03 gives a flow of -7,500.
                norm[i] = sign[i] * notional[i] * accrual[i];
                isSnowball[i] = payoff[i].IsSnowBall();
            }

            // Coupons are converted only when the leg currency differs from the trade currency.
            convertCashFlows = leg.Currency != tradeCcy;
            if (convertCashFlows)
            {
                cashFlowConverter = new MCFXConverter(model, leg.CashFlowFXConverter(), effCashFlows, pricingDate);
            }
        }

        public void SetLastCoupon(double lastCoupon_)
        {
            lastCoupon = lastCoupon_;
        }

        public void CalculateCashFlows(Model model, out double[] cf)
        {
            cf = new double[nCashFlows];
            // A local copy restarts the snowball chain from lastCoupon on every path; each
            // snowball coupon feeds the next one, while other flows leave the chain unchanged.
            double localLastCoupon = lastCoupon;
            for (int i = 0; i < nCashFlows; i++)
            {
                if (isSnowball[i])
                {
                    // With a previous coupon of 0.02 the model might return 0.025, which then
                    // becomes the input for the next snowball flow.
                    double snb = model.Snowball(payoff[i], localLastCoupon);
                    cf[i] = snb * norm[i];
                    localLastCoupon = snb;
                }
                else
                {
                    cf[i] = model.Rate(payoff[i]) * norm[i];
                }
            }
            if (convertCashFlows)
            {
                for (int i = 0; i < nCashFlows; i++)
                {
                    // Index i addresses a converter built over effCashFlows, so this relies on the
                    // payoffs matching those flows one to one and in order.
                    cf[i] *= cashFlowConverter.Conversion(i);
                }
            }
            if (includeFinalPayment)
            {
                // The principal takes the last flow's sign and is converted with its own
                // converter: sign +1, amount 100 and FX 1.1 add 110 to the last flow.
                double finalPmt = sign[nCashFlows - 1] * finalPayment;
                if (convertFinalPayment)
                {
                    finalPmt *= finalPaymentConverter.Conversion();
                }
                cf[nCashFlows - 1] += finalPmt;
            }
        }

        public double[] TPay()
        {
            return tPay;
        }

        public double[] TFix()
        {
            return tFix;
        }

        public double[] Accrual()
        {
            return accrual;
        }

        public double[] Notional()
        {
            return notional;
        }

        public double[] Sign()
        {
            return sign;
        }

        public double[] Norm()
        {
            return norm;
        }

        public double Denomination()
        {
            return denomination;
        }

        /// <summary>
        /// Every payoff gets the same grid and valuation date so its fixing and payment times map
        /// onto the simulated path.
        /// </summary>
        public void SetTimeGrid(double[] timeGrid, Date valDate)
        {
            foreach (ModelPayoff payoff_ in payoff)
            {
                payoff_.SetTimeGrid(timeGrid, valDate);
            }
        }
    }
}
