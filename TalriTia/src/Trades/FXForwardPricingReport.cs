/*
 * Adds the PVs of the trade-currency and strike-currency legs to the base pricing report.
 */
using System.Windows.Forms;

namespace TalriTia.Trades
{
    public class FXForwardPricingReport : PricingReport
    {
        #region Properties

        public double TradeCurrencyLegPV { get; set; }
        public double StrikeCurrencyLegPV { get; set; }

        #endregion
    }
}
