namespace TalriTia.Valuation
{
    /// <summary>
    /// Reduced structure for a fitted option
    /// </summary>
    public class FittedOption
    {
        /// <summary>
        /// The fitted maturity
        /// </summary>
        public Date Maturity { get; set; }

        /// <summary>
        /// The fitted strike
        /// </summary>
        public double Strike { get; set; }

        /// <summary>
        /// The fitted market price
        /// </summary>
        public double MarketPrice { get; set; }

        /// <summary>
        /// The fitted model price
        /// </summary>
        public object ModelPrice { get; set; }

        /// <summary>
        /// The fitted market normal volatility
        /// </summary>
        public double MarketVolatility { get; set; }

        /// <summary>
        /// The fitted model normal volatility
        /// </summary>
        public object ModelVolatility { get; set; }

        /// <summary>
        /// The price difference
        /// </summary>
        public object PriceDifference { get; set; }

        /// <summary>
        /// The volatility difference
        /// </summary>
        public object VolatilityDifference { get; set; }
    }
}
