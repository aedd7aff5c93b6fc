/*
 * Abstract two-leg swap: subclasses supply the legs through SetLeg1 and SetLeg2, and Set ties both
 * to the swap currency, a counterparty discount curve and, for resetting swaps, an FX converter
 * that drives one leg's notional from the other's. SetMarketData and Calibrate run the base step
 * first and then each leg in turn, and CalculateOnly times each leg's cash flows and accrued
 * before handing the swap to the pricing method.
 */
using System;

namespace TalriTia.Trades
{
    
    public abstract class Swap : Trade
    {
        protected Leg leg1, leg2;

        public string ResettingLeg { get; set; }

        protected abstract Leg SetLeg1();
        protected abstract Leg SetLeg2();
        
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // The discount curve is chosen by the swap currency together with the counterparty.
            discCurve = db.DiscountCurve(Currency,cpty);

            leg1 = SetLeg1(); leg1.Set(Currency, db, unique);
            leg2 = SetLeg2(); leg2.Set(Currency, db, unique);

            // At least one leg must share the swap currency; a USD swap with EUR and JPY legs
            // throws here.
            if (leg1.Currency != Currency && leg2.Currency != Currency) throw new Exception("The swap must have its currency equal to one of its legs's");

            // A null or "None" ResettingLeg skips all notional resetting.
            if (ResettingLeg != null && ResettingLeg != "None")
            {
                // Each leg's principal must be in the leg's own currency, and its amount must
                // match the leg notional within 0.0001.
                if (leg1.Currency != leg1.PrincipalPayment.Currency || !leg1.Notional.EqualTo(leg1.PrincipalPayment.Amount, 0.0001))
                    throw new Exception("Leg1 denomination/principal settings not supported for resetting swaps");

                if (leg2.Currency != leg2.PrincipalPayment.Currency || !leg2.Notional.EqualTo(leg2.PrincipalPayment.Amount, 0.0001))
                    throw new Exception("Leg2 denomination/principal settings not supported for resetting swaps");

                FXConverter fx = IndexFactory.GetFXConverter(leg1.Currency, leg2.Currency, db, unique);

                // The resetting leg is the conversion target: with "Leg1", leg2 currency is
                // converted into leg1 currency and applied to leg2's notional.
                if (ResettingLeg == "Leg1")
                {
                    fx.SetConversionDirection(leg2.Currency, leg1.Currency);
                    leg1.SetResettingNotional(leg2.Notional, fx);
                }
                else if (ResettingLeg == "Leg2") 
                {
                    fx.SetConversionDirection(leg1.Currency, leg2.Currency);
                    leg2.SetResettingNotional(leg1.Notional, fx);
                }
                else throw new Exception("Invalid leg reset type: " + ResettingLeg);
            }
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            leg1.SetMarketData(date, db);
            leg2.SetMarketData(date, db);
        }

        protected override void Calibrate(Date date)
        {
            base.Calibrate(date);
            leg1.Calibrate(date);
            leg2.Calibrate(date);
        }

        protected override void CalculateOnly(Date pricingDate, Date settlDate)
        {
            // Cash flows are timed before accrued is computed, and accrued is taken at the
            // settlement date, not the pricing date.
            leg1.TimeCashFlows(pricingDate, settlDate); leg1.CalculateAccrued(settlDate);
            leg2.TimeCashFlows(pricingDate, settlDate); leg2.CalculateAccrued(settlDate);
            pricingReport = method.CalculateSwap(pricingDate, settlDate, this);
        }

        public Leg Leg1() { return leg1; }
        public Leg Leg2() { return leg2; }
    }
}
