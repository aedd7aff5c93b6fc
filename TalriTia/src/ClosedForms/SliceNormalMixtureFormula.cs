/*
 * Prices options as a weighted sum of Black prices over lognormal components whose forwards are
 * F(1 + mean). GetParameters unpacks a flat vector and derives the first component's weight and
 * mean so that the weights sum to 1 and the weighted means sum to 0. Price, Volatility,
 * ImpliedVolatility and Density all work on the unpacked arrays.
 */
using System;

using TalriTia.Maths;

namespace TalriTia.ClosedForms
{
	public class SliceNormalMixtureFormula : IPriceFormula
	{
		private int nComponents;

		public SliceNormalMixtureFormula(int nComponents_)
		{
			nComponents = nComponents_;
		}

		public double Price(double fwd, double strike, double t, bool isCall, double[] p)
		{
			double[] weight, mean, vol;
			GetParameters(nComponents, p, out weight, out mean, out vol);
			return Price(fwd, strike, t, isCall, weight, mean, vol);
		}

		/// <summary>
		/// Layout: x[0] is the vol of component 0, and for n ≥ 1, x[3n - 2], x[3n - 1] and x[3n]
		/// are that component's weight, mean and vol, so x needs 3 nComponents - 2 entries.
		/// Example: x = [0.2, 0.3, 0.1, 0.4] gives component 0 a weight of 0.7 and a mean of -0.03
		/// / 0.7 ≈ -0.0429.
		/// </summary>
		public static bool GetParameters(int nComponents, double[] x, out double[] weight, out double[] mean, out double[] vol, bool continueIfInvalid = false)
		{
			double minW = 1e-8;

			weight = new double[nComponents];
			mean = new double[nComponents];
			vol = new double[nComponents];
			vol[0] = x[0];

			double weightComplement = 1.0;
			double jumps = 0.0;
			for (int n = 1; n < nComponents; ++n)
			{
				double w = x[3 * n - 2];
				double m = x[3 * n - 1];
				weight[n] = w;
				mean[n] = m;
				vol[n] = x[3 * n];

				weightComplement -= w;
				jumps -= w * m;
			}

			weight[0] = weightComplement;
			// Makes the weighted means sum to 0, so the mixture keeps the forward at F.
			mean[0] = jumps / weightComplement;

			bool isValid = true;
			if (weightComplement < minW)
			{
				isValid = false;
			}

			// An invalid set throws unless continueIfInvalid is true, in which case false is
			// returned with the arrays still filled.
			if (isValid || !isValid & continueIfInvalid)
			{
				return isValid;
			}
			else
			{
				throw new Exception("Invalid NormalMixture parameters");
			}
		}

		public static double Price(double F, double K, double T, bool isCall, double[] w, double[] mu, double[] vol)
		{
			int n = w.Length;

			if (mu.Length != n || vol.Length != n)
			{
				throw new Exception("Size do not match in normal mixture formula");
			}

			double p = 0.0;
			double s = Math.Sqrt(T);

			for (int i = 0; i < n; ++i)
			{
				p += w[i] * BlackFormula.Price(F * (1.0 + mu[i]), K, vol[i] * s, isCall);
			}

			return p;
		}

		/// <summary>
		/// Variant that shifts the strikes as well and takes each component's total variance
		/// directly.
		/// </summary>
		public static double Price(double F, double K, bool isCall, double[] w, double[] mu, double[] nu, double[] var)
		{
			int n = w.Length;

			if (mu.Length != n || nu.Length != n || var.Length != n)
			{
				throw new Exception("Size do not match in normal mixture formula");
			}

			double p = 0.0;

			for (int i = 0; i < n; ++i)
			{
				p += w[i] * BlackFormula.Price(F * (1.0 + mu[i]), K * (1.0 + nu[i]), Math.Sqrt(var[i]), isCall);
			}

			return p;
		}

		public static double Volatility(double t, double x, int nComponents, double[] p)
		{
			double[] weight, growth, sigma;
			GetParameters(nComponents, p, out weight, out growth, out sigma);

			bool isCall = true;

			// Prices with forward 1 and strike x, then backs out a Black volatility.
			return BlackFormula.ImpliedVolatility(Price(1.0, x, t, isCall, weight, growth, sigma), 1.0, x, t, isCall, 0.0, 10.0, 1000000, 1e-9);
		}

		public static double ImpliedVolatility(double T, double K, double F, double[] w, double[] mu, double[] vol)
		{
			return BlackFormula.ImpliedVolatility(Price(F, K, T, true, w, mu, vol), F, K, T, true, 0.0, 10.0, 1000000, 1e-9);
		}

		public static double Density(double T, double K, double F, double[] w, double[] mu, double[] vol)
		{
			int n = w.Length;

			if (mu.Length != n || vol.Length != n)
			{
				throw new Exception("Size do not match in normal mixture density");
			}

			double p = 0.0;
			double s = Math.Sqrt(T);

			for (int i = 0; i < n; ++i)
			{
				double nuSqrtT = vol[i] * s;
				double d2 = Math.Log(F * (1.0 + mu[i]) / K) / nuSqrtT - 0.5 * nuSqrtT;
				// Adds each component's lognormal density at K, weighted by w[i].
				p += w[i] * Math.Exp(-0.5 * d2 * d2) / (K * nuSqrtT) / Constant.C_SQRT2PI;
			}

			return p;
		}
	}
}
