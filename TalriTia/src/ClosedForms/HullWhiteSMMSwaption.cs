/*
 * Gives a Hull-White volatility ratio between the periods tF to tP1 and tF to tP2. The discount
 * factors are either supplied directly or read from the curve's zero curve.
 */
using TalriTia.Market;
using TalriTia.Valuation;

namespace TalriTia.ClosedForms
{
	public class HullWhiteSMMSwaption
	{
		public static double IVRatio(double tF, double tP1, double tP2, YieldCurve curve, HWVolatility vol)
		{
			ZeroCurve zc = curve.ZeroCurve();
			return IVRatio(tF, tP1, tP2, zc.P(tF), zc.P(tP1), zc.P(tP2), vol);
		}

		public static double IVRatio(double tF, double tP1, double tP2, double pF, double pP1, double pP2, HWVolatility vol)
		{
			// Computes (pF - pP2) B(tF, tP1) / ((pF - pP1) B(tF, tP2)).
			return (pF - pP2) * vol.B(tF, tP1) / (pF - pP1) / vol.B(tF, tP2);
		}
	}
}
