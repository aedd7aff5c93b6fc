/*
 * Precomputes the fixing, accrual and payment dates of a set of cash flows as model year fractions
 * from the valuation date. A time-stepping valuation can then ask, at any grid time, whether a
 * coupon is paid there and how much has accrued.
 */
using TalriTia.Valuation;
using TalriTia.Maths;
using System;

namespace TalriTia.Trades
{
    public class CashFlowHandler
    {
        private const double timeEpsilon = 1.0e-8;
        private DayCounter modelDayCount = new ModelDayCounter();

        protected CashFlow[] cashFlows;
        protected double[] tFix;
        protected double[] tAccS;
        protected double[] tAccE;
        protected double[] tPay;
        protected double[] coupons;

        public CashFlowHandler(CashFlow[] expectedCashFlows, double[] expectedCoupons, Date valDate)
        {
            cashFlows = expectedCashFlows;
            coupons = expectedCoupons;

            int size = cashFlows.Length;

            // Coupons are matched to cash flows by position, so both arrays must have the same
            // length.
            if (coupons.Length != size)
            {
                throw new System.Exception("Invalid number of cash flows found in convertible bond");
            }

            tFix = new double[size];
            tAccS = new double[size];
            tAccE = new double[size];
            tPay = new double[size];
            for (int i = 0; i < size; ++i)
            {
                CashFlow flow = cashFlows[i];

                tFix[i] = modelDayCount.YearFraction(valDate, flow.Fixing);
                tAccS[i] = modelDayCount.YearFraction(valDate, flow.AccStart);
                tAccE[i] = modelDayCount.YearFraction(valDate, flow.AccEnd);
                tPay[i] = modelDayCount.YearFraction(valDate, flow.Pay);
            }
        }

        public void Get(double t, out double fullAcc, out double currentAcc, out double coupon)
        {
            int idx;

            // Payment times are matched within timeEpsilon; away from a payment date the full
            // accrual and the coupon are both reported as 0.
            bool isPaymentDate = tPay.Contains(t, out idx, timeEpsilon);
            fullAcc = isPaymentDate ? cashFlows[idx].Acc : 0.0;
            coupon = isPaymentDate ? coupons[idx] : 0.0;

            int idx2;
            bool isFixingDate = TimeGridTools.IsIn(t, tFix, tPay, out idx2, timeEpsilon);
            // When t is a payment date, the fixing-to-payment window found here must belong to the
            // same flow.
            if (isPaymentDate && idx2 != idx)
            {
                throw new System.Exception("Unexpected mistmatch in time grid");
            }

            currentAcc = 0.0;
            if (isFixingDate)
            {
                // Accrual grows linearly across the accrual period: Acc 0.5, tAccS 1.0, tAccE 1.5
                // and t 1.25 give 0.5 × 0.25 / 0.5 = 0.25.
                currentAcc =
                    cashFlows[idx2].Acc
                    * (t - tAccS[idx2])
                    / (tAccE[idx2] - tAccS[idx2]);
            }
        }

        public double[] TimeGrid()
        {
            return VectorAlgebra.MergeVectors(tFix, tPay);
        }

        public double Maturity()
        {
            // Takes the last payment time in array order.
            return tPay.Back();
        }

    }
}
