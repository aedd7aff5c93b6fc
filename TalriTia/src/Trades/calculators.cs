/*
 * Prices an FX forward in closed form. Both legs are discounted from maturity back to the
 * settlement date on the trade's discount curve, and the strike amount is divided by the FX
 * forward at maturity. FXForwardCalculator holds the report that Calculate fills and PricingReport
 * returns.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Maths;
using TalriTia.Valuation;
using System;

namespace TalriTia.Trades
{
    public class AnalyticFXForwardCalculator : FXForwardCalculator
    {
        public override void Calculate(FXForward trade, Date pricingDate, Date settlDate)
        {
            #region Local data
            Date valDate = trade.Maturity;
            string tradeDirection = trade.Side.ToUpper();
            bool buy;
            if (tradeDirection == "BUY")
            {
                buy = true;
            }
            else if (tradeDirection == "SELL")
            {
                buy = false;
            }
            else
            {
                // The side is compared case-insensitively, and anything other than BUY or SELL
                // throws.
                throw new System.Exception("Invalid trade side in FX forward");
            }
            YieldCurve fxCurve = trade.DiscountCurve();
            SpotFXIndex fxIndex = trade.FXIndex();
            #endregion

            double buySell = buy ? 1.0 : -1.0;
            double forward = fxIndex == null ? 1.0 : fxIndex.Forward(valDate);
            // The discount factor from settlement to maturity is the ratio of two values on the
            // same curve.
            double df = fxCurve.P(valDate) / fxCurve.P(settlDate);

            double tradeLegPV = buySell * trade.Notional * df;
            // Example: a buy with Notional 1,000,000, strike amount 1,100,000, forward 1.1 and df
            // 0.98 gives leg PVs of 980,000 and −980,000, so the PV is 0.
            double strikeLegPV = -buySell * trade.StrikeCurrencyAmount / forward * df;

            pricingReport = new FXForwardPricingReport();
            pricingReport.TradeCurrencyLegPV = tradeLegPV;
            pricingReport.StrikeCurrencyLegPV = strikeLegPV;
            pricingReport.PV = tradeLegPV + strikeLegPV;
        }
    }

    public abstract class FXForwardCalculator
    {
        public abstract void Calculate(FXForward trade, Date pricingDate, Date settlDate);

        public FXForwardPricingReport PricingReport()
        {
            return pricingReport;
        }

        /// <summary>
        /// Null until Calculate has run.
        /// </summary>
        protected FXForwardPricingReport pricingReport;
    }
}
