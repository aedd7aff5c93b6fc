/*
 * Base for option pricers: Calculate stores a report that PricingReport returns; it is null before
 * Calculate.
 */
using TalriTia.Valuation;

namespace TalriTia.Trades
{
    public abstract class OptionCalculator
    {
        protected OptionPricingReport pricingReport;

        public OptionPricingReport PricingReport()
        {
            return pricingReport;
        }

        public abstract void Calculate(Option trade, Date pricingDate, Date settlDate);
    }
}
