/*
 * Adds Shift to one quote, looked up by QuoteID when Set runs, and reverts it on Reset.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Risk.Scenarios {
	public class SingleQuoteScenario : Scenario {
		public string QuoteID { get; set; }
		private Quote quote;

		public override void Set(DataBase db, bool unique) {
			base.Set(db, unique);
			// Set must run before Generate or Reset.
			quote = QuoteFactory.Get(this.QuoteID, db, unique);
		}

		public override void Generate() {
			double currentValue = quote.GetCurrentValue();
			quote.Update(currentValue + this.Shift);
		}

		public override void Reset() {
			quote.Revert();
		}
	}
}
