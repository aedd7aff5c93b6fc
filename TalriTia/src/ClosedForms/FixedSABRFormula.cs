/*
 * Evaluates the RSABR volatility with beta held at the constructor value, so p carries only
 * rAlpha, nu and rho in p[0], p[1] and p[2].
 */
namespace TalriTia.ClosedForms
{
	public class FixedSABRFormula : IVolatilityFormula
	{
		private double fixedB;

		public FixedSABRFormula(double fixedB_)
		{
			fixedB = fixedB_;
		}

		public double Volatility(double t, double x, double fwd, double[] p)
		{
			return RSABRFormula.Volatility(t, x, p[0], fixedB, p[1], p[2]);
		}
	}
}
