/*
 * Defines the SVITS1 term structure: an 11-entry parameter vector that SVIConverterTS1 maps to SVI
 * slice values at any positive time, a surface class that fits it with the "DE" optimizer under
 * fixed bounds, and a constraint that rejects vectors breaking a butterfly bound up to tMax or
 * making a variance expression nearly vanish. The surface hands the same converter to its base
 * class and to the objective, so fitting and later evaluation use one mapping.
 */
using TalriTia.Maths.Optimization;

namespace TalriTia.Market
{
	// Time-dependent SVI 1
	public class SVITS1 : SVITS
	{
		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVITS1() : base(new SVIConverterTS1())
		{
			// Objective
			type = "SVITS1";
			bool relative = true;
			objective = new SVITSObjective(converter, relative);
			
			// Optimization parameters
			lwBound = new double[] { 0.0, 0.00001, -1.0, 0.1, 0.0, 0.0001, -0.99, -0.5, 0, 0, -0.999 };
			// Bounds and start point follow GetParameters order: v0, vInf, B, tau, alpha, beta,
			// rho, x0star, lambda0, gamma, delta.
			upBound = new double[] { 1, 1.0, 1.0, 50.0, 5.0, 0.999, 0.2, 2.0, 2.0, 5.0, 5.0 };
			initPoint = new double[] { 0.1, 0.1, -0.1, 1, 0.1, 0.1, -0.3, 0.1, 0.1, 1.0, 1.0 };

			// Fitness constraint
			double tMax = 42;
			// The constraint receives the same bounds as the optimizer, so its range check matches
			// the search range.
			constraint = new SVITS1Constraint(lwBound, upBound, tMax);
			fitness     = new Fitness(objective, constraint, false);
			optimizerType = "DE";
			maxIter = 10000;
		}
	}

	// Term Structure Uncertain Paremeter converter
	public class SVIConverterTS1 : SVIConverter
	{
		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVIConverterTS1() : base(false)
		{
			nParameters = 11;
		}


		// Convert
		////////////////////
		public override void Convert(double t, double[] x, 
			out double a, out double b, out double r, out double m, out double s)
		{
			// Sanity checks
			if (t < 1.0e-12)
			{
				throw new System.Exception("SVITS1 is not calculable at t = 0");
			}

			// Parameters
			GetParameters(x, out double v0, out double vInf, out double B, 
				out double tau, out double alpha, out double beta, 
				out r, out double x0star, out double lambda0, 
				out double gamma, out double delta);
			
			// Sanity checks
			if (r < -1.0 || r > 1.0)
			{
				throw new System.Exception("Correlation should be between -1 and 1 in SVITS1");
			}
			// delta + 1 divides lambdat's growth term below and sets the exponent of the
			// alpha-gamma term.
			if (delta + 1 < 1.0e-12)
			{
				throw new System.Exception("Delta should be stricktly higher than -1 in SVITS1");
			}

			double sqrt1MR2 = 1 - r * r;
			if (sqrt1MR2 < 0)
			{
				throw new System.Exception("Correlation should be between -1 and 1 in SVITS1");
			}

			// Model variance
			double exponent = beta + delta;
			// This adds alpha * gamma * (1 - r^2) / (beta + delta + 1) * t^(beta + delta); within
			// the bounds, beta >= 0.0001 and delta > -1 keep the divisor positive.
			double internalA = alpha * gamma * sqrt1MR2 / (exponent + 1.0) * System.Math.Pow(t, exponent);
			double v0s = v0 * v0;
			double vinfs = vInf * vInf;
			// Variance part: for t = tau the factor 1 - exp(-t / tau) is about 0.632, and tau must
			// be non-zero because it divides t.
			internalA += -B * tau + vinfs + tau / t * (B * (t + tau) + v0s - vinfs) *
				(1.0 - System.Math.Exp(-t / tau));

			// TS equivalences
			b = alpha * System.Math.Pow(t, beta - 1);
			// lambdat grows from lambda0 by gamma * t^(delta + 1) / (delta + 1); gamma 1, delta 1,
			// t 2 adds 2.
			double lambdaPowDelta = gamma / (delta + 1) * System.Math.Pow(t, delta + 1);
			double lambdat = lambda0 + lambdaPowDelta;
			double internalM = x0star - r * (lambdat - lambda0);
			// a subtracts b * lambdat * (1 - r^2), the value held in sqrt1MR2.
			a = internalA - b * lambdat * sqrt1MR2;
			// Substituting internalM gives m = x0star + r * lambda0, so m does not vary with t.
			m = internalM + r * lambdat;
			s = lambdat * System.Math.Sqrt(sqrt1MR2);
		}


		// Get parameters
		////////////////////
		public static void GetParameters(double[] x, 
			out double v0, out double vinf, out double B, out double tau, 
			out double alpha, out double beta, out double rho,
			out double x0star, out double lambda0, out double gamma, out double delta)
		{
			// Any length other than 11 throws, which guards Convert and the constraint alike.
			if (x.Length != 11)
			{
				throw new System.Exception("The number of parameters should be 11 for SVITS1");
			}

			 v0 = x[0];
			 vinf = x[1];
			 B = x[2];
			 tau = x[3];
			 alpha = x[4];
			 beta = x[5];
			 rho = x[6];
			 x0star = x[7];
			 lambda0 = x[8];
			 gamma = x[9];
			 delta = x[10];
		}
	}

	// SVI Surface Constraint
	///////////////////////////////////////////////////////////////////////////
	public class SVITS1Constraint : ZeroSurfaceConstraint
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
		public SVITS1Constraint(double[] lwBound_, double[] upBound_, double tMax_, 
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
				SVIConverterTS1.GetParameters(x, out double v0, out double vinf, out double B,
					out double tau, out double alpha, out double beta, out double rho,
					out double x0star, out double lambda0, out double gamma, out double delta);

				// No butterfly arbitrage: Gatheral & Jacquier's Theorem 4.2
				if (alpha * System.Math.Pow(tMax, beta) > 4.0 / (1.0 + System.Math.Abs(rho)))
				{
					// Example: rho -0.3 sets the limit 4 / 1.3 ≈ 3.08; alpha 0.5, beta 0.5 and
					// tMax 42 give 0.5 * 6.48 ≈ 3.24, so the vector is rejected.
					sat = false;
				}

				// Additional constraint to prevent singularity in SVITS1 #6
				if (sat && !B.EqualTo(0.0, 1.0e-6))
				{
					// With B non-zero, tau under 1e-6 is rejected because the next test divides by
					// B * tau.
					if (tau < 1.0e-6)
					{
						sat = false;
					}
					else
					{
						double Btau = B * tau;
						double vinfs = vinf * vinf;
						double v0smvinfs = v0 * v0 - vinfs;
						// Only negative B can fail here; positive B with tau at least 1e-6 passes.
						if (B < 0 && vinfs + Btau * System.Math.Exp(-1 + 
							v0smvinfs / Btau) < 1.0e-6)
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
