/*
 * Cross currency basis swap quote adding reference and adjusted currencies plus mark-to-market and
 * resetting flags to SwapFloatFloat.
 */
namespace TalriTia.Market.Quotes {
    // Define Cross Currency Basis Swap
    public class CrossCurrencyBasis : SwapFloatFloat {
        public CrossCurrencyBasis() { }
        public string CurrencyRef { get; set; }
        public string CurrencyAdj { get; set; }
        public bool MtM { get; set; }
        public bool ResettingRef  { get; set; }
    }
}
