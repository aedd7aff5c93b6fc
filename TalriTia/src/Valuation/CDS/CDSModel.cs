/*
 * Holds the discount and credit curves shared by CDS models and prices two terms of a fixed cash
 * flow: the discounted coupon weighted by survival (D1) and by default probability over the
 * accrual (D4). SetCurves must run first.
 */
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation.CDS
{
    /// <summary>
    /// Base class for credit default swap models
    /// </summary>
    public abstract class CDSModel : Model
    {
        protected YieldCurve discCurve;
        protected YieldCurve credCurve;

        #region ************************* Methods *************************************
        public abstract double D2(Date valDate, Date settleDate, FixCashFlow cashFlow, bool bFirstCf, bool bLastCf);
        public abstract double D3(Date valDate, Date settleDate, FixCashFlow cashFlow, bool bFirstCf, bool bLastCf);
        public override void Calibrate(Date mktDate) { }
        public override void SetMarketData(Date d, DataBase db) { }

        public double D1(Date valDate, Date settleDate, FixCashFlow cashFlow, bool bLastCf, bool Tminus1 = false)
        {
            // The coupon is in basis points: 100 with Acc 0.25 gives 0.01 * 0.25 = 0.0025.
            var cpn = (cashFlow.Coupon / 10000) * cashFlow.Acc;

            double ce;
            if (Tminus1)
            {
                if (bLastCf)
                    ce = credCurve.P(cashFlow.AccEnd);
                else
                {
                    // One day before accrual end, except on the last cash flow, which keeps the
                    // full end date.
                    ce = credCurve.P(cashFlow.AccEnd - 1);
                }
            }
            else
                ce = credCurve.P(cashFlow.AccEnd);

            // When valDate is on or before settleDate, discounting runs to settleDate by dividing
            // by its discount factor.
            var df = valDate > settleDate ? discCurve.P(cashFlow.Pay) : discCurve.P(cashFlow.Pay) / discCurve.P(settleDate);
            return cpn * df * ce;
        }

        public double D4(Date valDate, Date settleDate, FixCashFlow cashFlow, bool bLastCf)
        {
            var cpn = (cashFlow.Coupon / 10000) * cashFlow.Acc;

            Date s = cashFlow.AccStart;
            if (s < valDate)
                s = valDate;

            // Drop in the credit curve from the later of accrual start and valDate to accrual end.
            var cs = credCurve.P(s) - credCurve.P(cashFlow.AccEnd);
            var df = valDate > settleDate ? discCurve.P(cashFlow.Pay) : discCurve.P(cashFlow.Pay) / discCurve.P(settleDate);

            return cpn * df * cs;
        }

        public virtual void SetCurves(YieldCurve discCurve_, YieldCurve credCurve_, Date valDate)
        {
            this.discCurve = discCurve_;
            this.credCurve = credCurve_;
        }
        #endregion ************************* Methods *************************************
    }
}
