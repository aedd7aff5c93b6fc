/*
 * Evaluates a SABR-type implied volatility at moneyness x after validating the parameters; p holds
 * rAlpha, beta, nu and rho in that order.
 */
using TalriTia.Maths;
using System;

namespace TalriTia.ClosedForms
{
	public class RSABRFormula : IVolatilityFormula
	{
		public double Volatility(double t, double x, double fwd, double[] p)
		{
			return Volatility(t, x, p[0], p[1], p[2], p[3]);
		}

		public static double Volatility(double t, double x, double rAlpha, double beta, double nu, double rho)
		{
			// x = K / F;
			bool b = true;

			if (b)
			{
				b = rAlpha > 0.0;
			}

			if (b)
			{
				b = beta >= 0.0 && beta <= 1.0;
			}

			if (b)
			{
				b = nu >= 0.0;
			}

			if (b)
			{
				b = Math.Pow(rho, 2.0) < 1.0;
			}

			if (!b)
			{
				throw new Exception("Invalid parameters in SABR formula");
			}

			double eB = 1.0 - beta;

			// With beta = 1, eB = 0, so sAtm = rAlpha and fx = 1.
			double sAtm = rAlpha / Math.Pow(x, 0.5 * eB);

			double l;

			// Near x = 1, within 1e-8, a polynomial in dX replaces the log.
			if (!x.EqualTo(1.0, 1e-8))
			{
				l = -Math.Log(x);
			}
			else
			{
				double dX = x - 1.0;
				l = -dX - 0.5 * dX * dX;
			}

			double l2 = Math.Pow(eB * l, 2.0);

			// Denominator series in the scaled log-moneyness.
			double fx = 1.0 + l2 / 24.0 + l2 * l2 / 1920.0;

			double u = 1.0 + (Math.Pow(eB * sAtm, 2.0) / 24.0 + 0.25 * rho * beta * nu * sAtm + (2.0 - 3.0 * rho * rho) * (nu * nu / 24.0)) * t;

			double z = nu / sAtm * l;
			double zsq = z * z;

			double zfun;
			// For tiny z the ratio z / x(z) is replaced by its Taylor expansion, avoiding 0 / 0.
			if (Math.Abs(zsq) > 1.0000000000000002e-14)
			{
				double oneM2Rz = 1.0 - 2.0 * rho * z;
				double x2 = (Math.Sqrt(oneM2Rz + zsq) + z - rho) / (1.0 - rho);
				double xz = Math.Log(x2);
				zfun = z / xz;
			}
			else
			{
				zfun = 1.0 - 0.5 * rho * z - (3.0 * rho * rho - 2.0) * z * z / 12.0;
			}

			return sAtm / fx * zfun * u;
		}
	}
}
