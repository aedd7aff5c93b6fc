/*
 * Base class for per-factor Heston coefficient providers. Subclasses return the Riccati
 * coefficients for a time and frequency through Convert, and theta and nu through GetThetaNu. The
 * class holds its own copy of the parameters and two times.
 */
using TalriTia.Maths;
using System;

namespace TalriTia.ClosedForms
{
	public abstract class HestonConverter
	{
		protected double T0, T1;
		protected double[] parameters;

		public abstract void Convert(double tau, complex u, out double a, out double BR, out double BI, out double CR, out double CI);
		public abstract void GetThetaNu(ref double theta, ref double nu);

		public HestonConverter(double[] parameters_, double T0_, double T1_)
		{
			parameters = parameters_.Copy();

			T0 = T0_;
			T1 = T1_;
		}

		public double GetT0()
		{
			return T0;
		}

		public double[] GetParameters()
		{
			return parameters;
		}

		protected double B(double t, double T, double lambda)
		{
			// Computes (exp(-lambda(T - t)) - 1) / lambda, switching to its limit t - T when
			// |lambda| < 1e-5; for example, t = 0 and T = 2 give -2 in the limit.
			return Math.Abs(lambda) < 1e-5 ? t - T : (Math.Exp(-lambda * (T - t)) - 1.0) / lambda;
		}
	}
}
