/*
 * Fixed-float swap rate quote across two currencies; Set copies the AdjustFix property into a
 * private field after the base setup.
 */
namespace TalriTia.Market.Quotes {
    public class CrossCurrencySwapRate : SwapFixFloat {
        public CrossCurrencySwapRate() { }
        public string CurrencyFix { get; set; }
        public string CurrencyFlt { get; set; }
        public bool AdjustFix { get; set; }

        bool adjustFix;

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            adjustFix = AdjustFix;
        }

    }
}
