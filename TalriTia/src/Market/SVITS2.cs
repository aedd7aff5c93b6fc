/*
 * Defines the SVITS2 term structure: a 15-entry parameter vector that SVIConverterTS2 maps to SVI
 * slice values at any positive time, with correlation, m and s each moving exponentially from a
 * start value to a long-run value. SVITS2 fits it with the "DE" optimizer under fixed bounds, and
 * SVITS2Constraint rejects vectors that break a butterfly bound up to its time limit or make a
 * variance expression nearly vanish. Fitting and evaluation share one converter instance.
 */
using TalriTia.Maths.Optimization;

namespace TalriTia.Market
{
	// Time-dependent SVI 2
	public class SVITS2 : SVITS
	{
		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVITS2() : base(new SVIConverterTS2())
		{
			// Objective
			type = "SVITS2";
			bool relative = true;
			objective = new SVITSObjective(converter, relative);

			// Optimization parameters
			lwBound = new double[] { 0.0, 0.00001, -1.0, 0.1,
				0.0, 0.0001, -0.99, -0.99, 0.1, -0.99, -0.99, 0.1, 0, 0, 0.1 };
			// Order follows GetParameters: v0, vInf, B, tauV, alpha, beta, rho0, rhoInf, tauRho,
			// m0, mInf, tauM, sigma0, sigmaInf, tauSigma; all four time scales have lower bound
			// 0.1, so no exponent in Convert divides by zero within the bounds.
			upBound = new double[] { 1, 1.0, 1.0, 50.0, 5.0, 0.999,
				0.2, 0.3, 50.0, 1, 1.0, 50, 2.0, 2.0, 50.0 };
			initPoint = new double[] { 0.1, 0.1, -0.1, 1, 0.1, 0.1,
				-0.3, -0.3, 1.0, 1.0, 0.5, 0.5, 0.1, 0.1, 1.0 };
			// strikeMonini is passed as the constraint's tMax, the time up to which the butterfly
			// bound is checked.
			double strikeMonini = 42;

			// Enforce constraint
			constraint = new SVITS2Constraint(lwBound, upBound, strikeMonini);
			fitness     = new Fitness(objective, constraint, false);
			optimizerType = "DE";
			maxIter = 10000;
		}
	}


	// Term Structure Uncertain Paremeter converter
	public class SVIConverterTS2 : SVIConverter
	{
		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVIConverterTS2() : base(false)
		{
			nParameters = 15;
		}


		// Convert
		////////////////////
		public override void Convert(double t, double[] x,
			out double a, out double b, out double r, out double m, out double s)
		{
			// Sanity checks
			if (t < 1.0e-12)
			{
				throw new System.Exception("SVITS2 is not calculable at t = 0");
			}

			// Parameters
			GetParameters(x, out double v0, out double vinf, out double B,
				out double tauv, out double alpha, out double beta,
				out double rho0, out double rhoinf, out double tauRho,
				out double m0, out double minf, out double taum,
				out double sigmaRef, out double sigmainf, out double tauSigma);

			// Sanity checks
			if (rho0 < -1.0 || rho0 > 1.0)
			{
				throw new System.Exception("Correlation should be between -1 and 1 in SVITS2");
			}
			if (rhoinf < -1.0 || rhoinf > 1.0)
			{
				throw new System.Exception("Correlation should be between -1 and 1 in SVITS2");
			}

			// Model variance
			double v0s = v0 * v0;
			double vinfs = vinf * vinf;
			// Same variance expression as in SVITS1 without its alpha-gamma term; tauv divides t,
			// so it must be non-zero.
			double exactA = -B * tauv + vinfs + tauv / t * (B * (t + tauv) +
				v0s - vinfs) * (1.0 - System.Math.Exp(-t / tauv));

			// TS equivalences
			b = alpha * System.Math.Pow(t, beta - 1);
			// Each of r, m and s blends its start and long-run values with weight 1 - exp(-t /
			// tau); rho0 -0.3, rhoinf 0.1 and t = tauRho give r = -0.3 + 0.4 * 0.632 ≈ -0.047.
			r = rho0 + (rhoinf - rho0) * (1.0 - System.Math.Exp(-t / tauRho));
			m = m0 + (minf - m0) * (1.0 - System.Math.Exp(-t / taum));
			s = sigmaRef + (sigmainf - sigmaRef) * (1.0 - System.Math.Exp(-t / tauSigma));
			// a needs the b, s and r computed above, so it comes last.
			a = exactA - b * s * System.Math.Sqrt(1.0 - r * r);
		}


		// Get parameters
		////////////////////
		public static void GetParameters(double[] x, 
			out double v0, out double vInf, out double B, out double tauV,
			out double alpha, out double beta, out double rho0, out double rhoInf, 
			out double tauRho, out double m0, out double mInf, out double tauM, 
			out double sigma0, out double sigmaInf, out double tauSigma)
		{
			// Any length other than 15 throws, which guards Convert and the constraint alike.
			if (x.Length != 15)
			{
				throw new System.Exception("The number of parameters should be 15 for SVITS2");
			}

			v0 = x[0];
			vInf = x[1];
			B = x[2];
			tauV = x[3];
			alpha = x[4];
			beta = x[5];
			rho0 = x[6];
			rhoInf = x[7];
			tauRho = x[8];
			m0 = x[9];
			mInf = x[10];
			tauM = x[11];
			sigma0 = x[12];
			sigmaInf = x[13];
			tauSigma = x[14];
		}
	}

	// SVI Surface Constraint
	///////////////////////////////////////////////////////////////////////////
	public class SVITS2Constraint : ZeroSurfaceConstraint
	{

		//**********
		// PROPERTIES
		//**********

		// Time properties
		private double tMax;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVITS2Constraint(double[] lwBound_, double[] upBound_, double tMax_, 
			bool deathPenalty_ = true) : base(lwBound_, upBound_, deathPenalty_)
		{
			// Borders
			tMax = tMax_;
		}


		//**********
		// OPERATORS
		//**********

		// Satisfied
		////////////////////
		public override bool Satisfied(double[] x)
		{
			// The checks below run only when the base range check passes.
			bool sat = base.Satisfied(x);
			if (sat)
			{
				SVIConverterTS2.GetParameters(x, out double v0, out double vinf, out double B,
					out double tauv, out double alpha, out double beta, out double rho0, 
					out double rhoinf, out double tauRho, out double m0, out double minf, 
					out double taum, out double sigma0, out double sigmainf, out double tauSigma);

				// No butterfly arbitrage: Gatheral & Jacquier's Theorem 4.2
				if (alpha * System.Math.Pow(tMax, beta) >
					4.0 / (1.0 + System.Math.Max(System.Math.Abs(rho0), System.Math.Abs(rhoinf))))
				{
					// For positive tauRho, r lies between rho0 and rhoinf at every t, so using the
					// larger absolute value covers the whole path.
					sat = false;
				}

				// Additional constraint to prevent singularity in SVITS2 # 9
				if (sat && !B.EqualTo(0.0, 1.0e-6))
				{
					// With B non-zero, tauv under 1e-6 is rejected because the next test divides
					// by B * tauv.
					if (tauv < 1.0e-6)
					{
						sat = false;
					}
					else
					{
						double Btau = B * tauv;
						double v0s = v0 * v0;
						double vinfs = vinf * vinf;
						double v0smvinfs = v0s - vinfs;
						// Only negative B can fail here; the expression must stay at or above
						// 1e-6.
						if (B < 0 && vinfs + Btau * System.Math.Exp(-1 + v0smvinfs 
							/ Btau) < 1.0e-6)
						{
							return false;
						}
					}
				}
			}
			return sat;
		}
	}
}
