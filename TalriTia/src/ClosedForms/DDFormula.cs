/*
 * Prices options in a displaced diffusion model. When beta is near zero it uses a normal formula;
 * otherwise it shifts the forward and strike and prices with Black. ImpliedVolatility converts
 * such a price, taken with forward 1, into a Black volatility.
 */
using TalriTia.Maths.Distributions;
using System;

namespace TalriTia.ClosedForms
{
	public class DDFormula : IPriceFormula
	{
		private const double stDevThreshold = 1e-7;

		public double Price(double fwd, double strike, double t, bool isCall, double[] p)
		{
			// p[0] is the volatility, scaled by sqrt(t) into a standard deviation; p[1] is beta.
			return Price(fwd, strike, p[0] * Math.Sqrt(t), isCall, p[1]);
		}

		public static double Price(double F, double K, double stDev, bool isCall, double beta)
		{
			if (stDev < 0.0)
			{
				throw new Exception("Negative standard deviation in Displaced Diffusion formula");
			}

			double res;

			double sgn = isCall ? 1.0 : -1.0;

			if (stDev < stDevThreshold)
			{
				// Below 1e-7 the price is just the intrinsic value.
				res = Math.Max(sgn * (F - K), 0.0);
			}
			else
			{
				NormalDistribution N = new NormalDistribution();

				if (beta.EqualTo(0.0, 1e-13))
				{
					// In the normal case the absolute deviation is |F * stDev|, and d measures
					// moneyness in those units.
					double total = Math.Abs(F * stDev);
					double d = (F - K) / total;
					res = total * (N.Density(d) + sgn * d * N.Cumulative(sgn * d));
				}
				else
				{
					// Example: F = 0.03 and beta = 0.5 give displ = 0.03, a1 = 0.06 and a2 = K +
					// 0.03, priced at volatility 0.5 * stDev. If a1 * a2 is 0 or below, the price
					// falls back to intrinsic.
					double displ = F * (1.0 - beta) / beta;

					double a1 = F + displ;
					double a2 = K + displ;

					res = (a1 * a2 > 0.0) ? BlackFormula.Price(a1, a2, beta * stDev, isCall) : Math.Max(sgn * (F - K), 0.0);
				}
			}

			return res;
		}

		public static double ImpliedVolatility(double t, double x, double s, double b)
		{
			return BlackFormula.ImpliedVolatility(Price(1.0, x, s * Math.Sqrt(t), true, b), 1.0, x, t, true, 0.0, 10.0, 1000000, 1e-9);
		}
	}
}
