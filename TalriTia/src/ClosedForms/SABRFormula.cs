/*
 * Evaluates the SABR implied Black volatility for a forward and strike after checking that alpha >
 * 0, beta is in [0, 1], nu ≥ 0 and rho^2 < 1; any violation throws.
 */
using TalriTia.Maths;
using System;

namespace TalriTia.ClosedForms
{
	public class SABRFormula
	{
		public static double Volatility(double fwd, double strike, double t, double alpha, double beta, double nu, double rho)
		{
			bool b = true;

			if (b)
			{
				b = alpha > 0.0;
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

			// f = fwd; K = strike

			double epsilon = 1e-8;

			double eB = 1.0 - beta;
			// (F K)^(1 - beta); its square root scales alpha into a volatility.
			double FK = Math.Pow(fwd * strike, eB);

			double sqrtFK = Math.Sqrt(FK);

			double logFK;

			if (!fwd.EqualTo(strike, epsilon))
			{
				logFK = Math.Log(fwd / strike);
			}
			else
			{
				double dKF = (fwd - strike) / strike;
				logFK = dKF - 0.5 * dKF * dKF;
			}

			// Example with beta = 1: FK = 1, so z = nu / alpha * ln(F / K) and the result is alpha
			// * res3 * res2.
			double z = nu / alpha * sqrtFK * logFK;
			double zsq = z * z;
			double oneM2Rz = 1.0 - 2.0 * rho * z;
			double bsq = eB * eB;
			double logFKSq = bsq * logFK * logFK;

			// Computed for every input but used only when z^2 exceeds the threshold below.
			double xz = Math.Log((Math.Sqrt(oneM2Rz + zsq) + z - rho) / (1.0 - rho));

			double res1 = sqrtFK * (1.0 + logFKSq / 24.0 + logFKSq * logFKSq / 1920.0);
			double res2 = 1.0 + t * (eB * eB * alpha * alpha / (24.0 * FK) + 0.25 * rho * beta * nu * alpha / sqrtFK + (2.0 - 3.0 * rho * rho) * (nu * nu / 24.0));

			double res3;
			if (Math.Abs(zsq) > 1.0000000000000002e-14)
			{
				res3 = z / xz;
			}
			else
			{
				// Series for z / x(z) near z = 0, where the log form would be 0 / 0.
				res3 = 1.0 - 0.5 * rho * z - (3.0 * rho * rho - 2.0) * z * z / 12.0;
			}

			return alpha / res1 * res3 * res2;
		}
	}
}
