/*
 * Evaluates the log characteristic function of a model built from separate Heston-type factors,
 * one HestonConverter per factor. For each factor, SolveRicatti steps a Riccati equation from 0 to
 * maturity with RicattiSolver, using the converter's coefficients. Log then adds up, across
 * factors, a theta-weighted sum over the steps and nu0 times the final Riccati value.
 */
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Solvers;
using System;

namespace TalriTia.ClosedForms
{
	public class HybridHestonCharacteristic : Characteristic
	{
		private HestonConverter[] converters;

		private int d;
		private double[] theta;
		private double[] nu0;
		private double[] dt;
		private int[] nscheme;

		public HybridHestonCharacteristic(double maturity_, HestonConverter[] converters_, int[] nscheme_) : base(maturity_)
		{
			nscheme = nscheme_;
			converters = converters_;
			d = converters.Length;

			if (d < 1)
			{
				throw new Exception("There should be at least one dimension in Hybrid Heston characteristic");
			}

			theta = new double[d];
			nu0 = new double[d];
			for (int n = 0; n < d; ++n)
			{
				// theta and nu0 are read once from each converter and stay fixed.
				converters[n].GetThetaNu(ref theta[n], ref nu0[n]);
			}

			dt = new double[d];
			for (int n = 0; n < d; ++n)
			{
				// Example: a maturity of 1 with 36 steps gives dt ≈ 0.0278.
				dt[n] = maturity / nscheme[n];
			}
		}

		public override complex Log(complex u)
		{
			complex[] N;
			complex M;
			SolveRicatti(u, out N, out M);

			for (int n = 0; n < d; ++n)
			{
				M += nu0[n] * N[n];
			}

			return M;
		}

		private void SolveRicatti(complex u, out complex[] N, out complex M)
		{
			complex[][] NN = new complex[d][];
			for (int n = 0; n < d; ++n)
			{
				NN[n] = new complex[nscheme[n] + 1];
				double BR = 0.0, BI = 0.0;
				NN[n][0] = new complex(BR, BI);
				double t = 0.0;
				for (int j = 0; j < nscheme[n]; ++j)
				{
					double a, CR, CI, AR, AI;
					// Convert is called at t = 0 first for each factor, which the cached
					// coefficients in HestonFXConverter depend on.
					converters[n].Convert(t, u, out a, out AR, out AI, out CR, out CI);
					RicattiSolver.SolveStep(ref BR, ref BI, dt[n], a, AR, AI, CR, CI);
					NN[n][j + 1] = new complex(BR, BI);
					t += dt[n];
				}
			}

			N = new complex[d];
			for (int n = 0; n < d; ++n)
			{
				N[n] = NN[n].Back();
			}

			M = new complex(0.0, 0.0);
			for (int n = 0; n < d; ++n)
			{
				for (int j = 0; j < nscheme[n]; ++j)
				{
					// Right-endpoint sum of theta * B over the grid, approximating its time
					// integral.
					M += theta[n] * dt[n] * NN[n][j + 1];
				}
			}
		}

		public override double InfinityScale()
		{
			// The scale is taken from the first parameter of the first converter only.
			return 1.0 / converters[0].GetParameters()[0];
		}

		public override Function Integrand(bool isF1, bool useJaeckel, double logMoneyness)
		{
			throw new Exception("Integrand not supported for Hybrid Heston");
		}
	}
}
