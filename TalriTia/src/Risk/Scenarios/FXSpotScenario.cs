/*
 * Shifts one FX spot quote by adding Shift, and reverts it on Reset. The quote is found through
 * the ID the database gives for the base/other currency pair.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Risk.Scenarios {
	public class FXSpotScenario : Scenario {
		public string BaseCurrency { get; set; }
		public string OtherCurrency { get; set; }

		private Quote directQuote;
		
		public override void Set(DataBase db, bool unique) {
			base.Set(db, unique);
			// Generate and Reset fail until Set has cached this quote.
			directQuote = QuoteFactory.Get(db.GetFXID(this.BaseCurrency, this.OtherCurrency), db, unique);
		}

		public override void Generate() {
			double currentValue = directQuote.GetCurrentValue() + this.Shift;
			directQuote.Update(currentValue);
		}

		public override void Reset() {
			directQuote.Revert();
		}
	}
}
