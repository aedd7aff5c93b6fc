/*
 * Base for Bermudan swaption pricers: Calculate must fill pricingReport before PricingReport is
 * read, or it returns null.
 */
using TalriTia.Valuation;

namespace TalriTia.Trades
{
    public abstract class BermudanSwaptionCalculator
    {
        protected BermudanSwaptionPricingReport pricingReport;

        public BermudanSwaptionPricingReport PricingReport()
        {
            return pricingReport;
        }

        public abstract void Calculate(BermudanSwaption swaption, Date pricingDate, Date settlDate);
    }
}
