/*
 * Shifts the first quote of each expiry row of an FX volatility surface by Shift, and reverts
 * those quotes on Reset.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Risk.Scenarios {
	public class FXVolatilityShift : Scenario {
		public string SurfaceID { get; set; }
		private FXSurface surface;
		private Option[] atmQuotes;
		private int nExpiries;

		public override void Set(DataBase db, bool unique) {
			base.Set(db, unique);
			surface = (FXSurface)ImpliedVolatilityFactory.Get(this.SurfaceID, db, unique);
			nExpiries = surface.Quotes().Length;

			atmQuotes = new Option[nExpiries];
			for (int i = 0; i < nExpiries; i++) {
				// Column 0 of each expiry row is taken and the other quotes in the row stay
				// unchanged. Each row must be non-empty.
				atmQuotes[i] = surface.Quotes()[i][0];
			}
		}

		public override void Generate() {
			for (int i = 0; i < nExpiries; i++) {
				atmQuotes[i].Update(atmQuotes[i].GetCurrentValue() + this.Shift);
			}
		}

		public override void Reset() {
			for (int i = 0; i < nExpiries; i++) {
				atmQuotes[i].Revert();
			}
		}
	}
}
