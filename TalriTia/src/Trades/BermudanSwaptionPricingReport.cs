/*
 * Extends PricingReport with a vanilla/exotic PV split and optional PDE or Monte Carlo exercise
 * boundaries.
 */
using TalriTia.Market;

namespace TalriTia.Trades
{
    public class BermudanSwaptionPricingReport : PricingReport
    {
        public double VanillaPV { get; set; }

        public double ExoticOptionPV { get; set; }

        public Valuation.PDEBoundary[] PDEBoundaries { get; set; }

        public Valuation.MCBoundary[] MCBoundaries { get; set; }
    }
}
