namespace TalriTia.Market.Quotes {
    // Define Tenor Basis Swap
    public class TenorBasis : SwapFloatFloat {
        /// <summary>
        /// Tenor basis swap, priced as a float-versus-float quote.
        /// </summary>
        public TenorBasis() { }
    }
}
