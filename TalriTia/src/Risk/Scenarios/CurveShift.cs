/*
 * Parallel-shifts a yield curve by adding Shift to each quote the curve returns, and reverts each
 * quote on Reset.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Risk.Scenarios {
	public class CurveShift : Scenario {
		public string CurveID { get; set; }
		private Quote[] quotes;
		private int nQuotes;

		/// <summary>
		/// Must be called before Generate or Reset, which use the cached quotes and count.
		/// </summary>
		public override void Set(DataBase db, bool unique) {
			base.Set(db, unique);
			YieldCurve curve = YieldCurveFactory.Get(this.CurveID, db, unique);
			quotes = curve.GetQuotes();
			nQuotes = quotes.Length;
		}

		public override void Generate() {
			for (int i = 0; i < nQuotes; i++) {
				double currentValue = quotes[i].GetCurrentValue();
				quotes[i].Update(currentValue + this.Shift);
			}
		}

		public override void Reset() {
			for (int i = 0; i < nQuotes; i++) {
				quotes[i].Revert();
			}
		}
	}
}
