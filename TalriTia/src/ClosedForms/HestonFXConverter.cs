/*
 * Supplies time-constant Riccati coefficients for one Heston factor from five parameters. Index 0
 * is sigma3 and 1 is rho3; index 2 is multiplied by kappa3 in GetThetaNu; 3 is kappa3 and 4 is
 * gamma3.
 */
using TalriTia.Maths;
using System;

namespace TalriTia.ClosedForms
{
	public class HestonFXConverter : HestonConverter
	{
		private double gamma3;
		private double kappa3;
		private double rho3;
		private double sigma3;

		private double hs3sq;
		private double rg3s3;

		/// <summary>
		/// Coefficient cache, filled only when Convert is called with tau at 0 and returned
		/// unchanged for every other tau.
		/// </summary>
		private double at;
		private double BRt;
		private double BIt;
		private double CRt;
		private double CIt;

		public HestonFXConverter(double[] parameters_, double T0_, double T1_) : base(parameters_, T0_, T1_)
		{
			if (parameters.Length != 5)
			{
				throw new Exception("Wrong number of parameters in HestonFXConverter");
			}

			sigma3 = parameters[0];
			rho3 = parameters[1];
			kappa3 = parameters[3];
			gamma3 = parameters[4];

			hs3sq = 0.5 * sigma3 * sigma3;
			rg3s3 = rho3 * gamma3 * sigma3;
		}

		public override void Convert(double tau, complex u, out double a, out double BR, out double BI, out double CR, out double CI)
		{
			double ur = u.R();
			double ui = u.I();

			// Callers must start each frequency u at tau = 0; otherwise the values cached for the
			// previous u are returned.
			if (tau.EqualTo(0.0, 1e-8))
			{
				at = 0.5 * gamma3 * gamma3;
				BRt = -kappa3 + rg3s3 * ur;
				BIt = rg3s3 * ui;
				// Real and imaginary parts of 0.5 sigma3^2 (u^2 - u).
				CRt = hs3sq * (ur * ur - ui * ui - ur);
				CIt = hs3sq * (2.0 * ur * ui - ui);
			}

			a = at;
			BR = BRt;
			BI = BIt;
			CR = CRt;
			CI = CIt;
		}

		public override void GetThetaNu(ref double theta, ref double nu)
		{
			theta = parameters[2] * kappa3;
			// nu is fixed at 1.
			nu = +1.0;
		}
	}
}
