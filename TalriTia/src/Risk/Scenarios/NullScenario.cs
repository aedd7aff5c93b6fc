/*
 * Scenario whose Generate and Reset do nothing, leaving market data unchanged.
 */
namespace TalriTia.Risk.Scenarios {
	public class NullScenario : Scenario {
		public override void Generate() {
		}

		public override void Reset() {
		}
	}
}
