/*
 * Spread index quote built from two sub-quotes fetched through QuoteFactory and combined as a
 * weighted difference.
 */
namespace TalriTia.Market.Quotes {
    public class SpreadIndex : IndexQuote {
        public SpreadIndex() { }
        public string Index1ID { get; set; }
        public string Index2ID { get; set; }
        public double Index1Coefficient { get; set; }
        public double Index2Coefficient { get; set; }
        
        protected override void SetSubQuotes(DataBase db, bool unique) {
            subQuoteIDs = new string[2];
            subQuotes = new Quote[2];

            subQuoteIDs[0] = Index1ID;
            subQuoteIDs[1] = Index2ID;

            // Sub-quotes get the same unique flag, so a unique spread shares its legs with other
            // users of those IDs.
            for (int i = 0; i < 2; i++) {
                subQuotes[i] = QuoteFactory.Get(subQuoteIDs[i], db, unique);
            }
        }
        // Return index1*Index1Coefficient - index2*Index2Coefficient
        protected override double Structure(double[] subValues) {
            // Coefficients 1 and 1 with values 0.03 and 0.01 give 0.02.
            return Index1Coefficient * subValues[0] - Index2Coefficient * subValues[1];
        }
    }
}
