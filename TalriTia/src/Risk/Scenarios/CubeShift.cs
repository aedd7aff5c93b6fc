/*
 * Scenario that adds Shift to every swaption quote in a volatility cube and reverts them all on
 * Reset.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Risk.Scenarios {
	public class CubeShift : Scenario {
		public string CubeID { get; set; }
		private VolatilityCube cube;
		private Swaption[][][] quotes;
		private int nTenors;
		private int nExpiries;
		private int nStrikes;

		/// <summary>
		/// Must run before Generate or Reset. The three sizes are read from the first entries, so
		/// quotes[0] and quotes[0][0] must exist and every row must have these sizes.
		/// </summary>
		public override void Set(DataBase db, bool unique) {
			base.Set(db, unique);
			cube = (Market.VolatilityCube)ImpliedVolatilityFactory.Get(this.CubeID, db, unique);
			quotes = cube.Quotes();
			nTenors = quotes.Length;
			nExpiries = quotes[0].Length;
			nStrikes = quotes[0][0].Length;
		}

		public override void Generate() {
			for (int i = 0; i < nTenors; i++) {
				for (int j = 0; j < nExpiries; j++) {
					for (int k = 0; k < nStrikes; k++) {
						quotes[i][j][k].Update(quotes[i][j][k].GetCurrentValue() + this.Shift);
					}
				}
			}
		}

		public override void Reset() {
			for (int i = 0; i < nTenors; i++) {
				for (int j = 0; j < nExpiries; j++) {
					for (int k = 0; k < nStrikes; k++) {
						quotes[i][j][k].Revert();
					}
				}
			}
		}
	}
}
