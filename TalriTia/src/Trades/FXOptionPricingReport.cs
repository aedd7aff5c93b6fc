/*
 * Premium fields the analytic FX calculator fills, scaled by 100.
 */
namespace TalriTia.Trades
{
    public class FXOptionPricingReport : OptionPricingReport
    {
        public double TradeCurrencyPremium { get; set; }

        public double StrikeCurrencyPremium { get; set; }
    }
}
