/*
 * Stores a Hull-White volatility and a pricing-method string that defaults to
 * "JamshidianMultipleCurve" and can be replaced through SetMethod.
 */
namespace TalriTia.Valuation
{
	using Maths;
	using static ArrayExtension;
	using System.Linq.Expressions;

	public class HWSwaptionCube
	{
		private HWVolatility modelVol;
		private string method;

		public HWSwaptionCube(HWVolatility modelVol_)
		{
			modelVol = modelVol_;
			method = "JamshidianMultipleCurve";
		}

		public void SetMethod(string method_)
		{
			method = method_;
		}
	}
}
