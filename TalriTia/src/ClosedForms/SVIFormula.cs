/*
 * Evaluates the SVI variance at moneyness x from p = a, b, r, m, s and returns its square root.
 */
using System;

namespace TalriTia.ClosedForms
{
	public class SVIFormula : IVolatilityFormula
	{
		public double Volatility(double t, double x, double fwd, double[] p)
		{
			return Volatility(t, x, p[0], p[1], p[2], p[3], p[4]);
		}

		public static double Volatility(double t, double x, double a, double b, double r, double m, double s)
		{
			double l = Math.Log(x) - m;
			double v = a + b * (r * l + Math.Sqrt(l * l + s * s));
			// Example: a = 0.04 and b = 0 give v = 0.04 and a result of 0.2; a negative v throws.
			if (v < 0.0)
			{
				throw new Exception("Negative variance in SVI formula");
			}

			return Math.Sqrt(v);
		}
	}
}
