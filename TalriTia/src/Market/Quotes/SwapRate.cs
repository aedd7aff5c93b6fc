/*
 * Swap rate quote that adds nothing to SwapFixFloat.
 */
namespace TalriTia.Market.Quotes {
    public class SwapRate : SwapFixFloat {
        public SwapRate() { }
    }
}
