/*
 * Abstract single-leg bond: subclasses supply the leg through SetLeg, and each lifecycle step runs
 * the trade base first and then the leg. Set must come before the other calls, because it creates
 * the leg and sets the discount curve from currency and counterparty. Pricing times the cash flows
 * and computes accrued interest at settlement before it passes the whole bond to the pricing
 * method.
 */
namespace TalriTia
{
    using Maths;

    namespace Trades
    {
        public abstract class Bond : Trade
        {
            //  Attributes
            //      Core attributes
            protected Leg leg;    //  All bonds have a leg
            //  Core methods
            public override void Set(DataBase db, bool unique)
            {
                base.Set(db, unique);
                // The leg comes from the subclass and must exist before leg.Set runs on it.
                leg = SetLeg();
                leg.Set(Currency, db, unique);
                discCurve = db.DiscountCurve(Currency, cpty);
            }
            public override void SetMarketData(Date date, DataBase db)
            {
                base.SetMarketData(date, db);

                leg.SetMarketData(date, db);
            }
            protected override void Calibrate(Date date)
            {
                base.Calibrate(date);

                leg.Calibrate(date);
            }
            protected override void CalculateOnly(Date pricingDate, Date settlDate)
            {
                // Time cash-flows if needed
                leg.TimeCashFlows(pricingDate, settlDate);

                // Calculated accrued interest
                leg.CalculateAccrued(settlDate);

                // The method reads this bond, so the leg's timing and accrual must already be
                // updated.
                pricingReport = method.CalculateBond(pricingDate, settlDate, this);
            }
            //  Inquiry methods
            public Leg Leg()
            {
                return leg;
            }
            public CashFlow[] CashFlows()
            {
                return leg.CashFlows();
            }
            //  Utility methods
            protected abstract Leg SetLeg();
        }
      }
}
