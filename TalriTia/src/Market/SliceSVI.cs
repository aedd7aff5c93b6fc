using ClosedForms = TalriTia.ClosedForms;
using Interpolations = TalriTia.Maths.Interpolations;
using Optimization = TalriTia.Maths.Optimization;

namespace TalriTia.Market
{
	// SVI surface fitted expiry by expiry //////////////////////////////////
	public class SliceSVI : SVISurface
	{

		//**********
		// PROPERTIES
		//**********

		// Calibration
		private SliceCalibrator                  calibrator = new SVICalibrator();

		// Slice parameters [a, b, r, m, s][expiry] and their interpolations in time
		private double[][]                       parameterGrid;
		private Interpolations.Interpolation[]   interpolations;
		private string[] dfltInterpolations = { "Linear", "Linear", "Linear", "Linear", "Linear" };
		private string[] dfltExtrapolations = { "Constant", "Constant", "Constant", "Constant", "Constant" };


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SliceSVI(string timeDirectionType) : base(timeDirectionType, true)
		{
			type = "SVI";
			int nParameters = dfltInterpolations.Length;
			interpolations = new Interpolations.Interpolation[nParameters];
			for (int k = 0; k < nParameters; k++)
			{
				interpolations[k] = Interpolations.InterpolationFactory.Get(dfltInterpolations[k],
					dfltExtrapolations[k]);
			}
		}


		//**********
		// OPERATOR METHODS
		//**********

		// Set fitted slices
		////////////////////
		private void SetCalibratedParameters(double[] tGrid, double[][] parameters)
		{
			SetExpiryAxis(tGrid);
			parameterGrid = parameters.Copy();
			for (int k = 0; k < interpolations.Length; k++)
			{
				interpolations[k].SetGrids(expiries, parameterGrid[k]);
			}
		}


		// Slice parameters at time t
		////////////////////
		public override void Cache(double t)
		{
			a = interpolations[0].Interpolate(t);
			b = interpolations[1].Interpolate(t);
			r = interpolations[2].Interpolate(t);
			m = interpolations[3].Interpolate(t);
			s = interpolations[4].Interpolate(t);
		}


		// Slice at an expiry
		////////////////////
		protected override double CalculateAtExpiry(int expIdx, double x)
		{
			// The fitted node is used as is. It also overwrites the cache.
			a = parameterGrid[0][expIdx];
			b = parameterGrid[1][expIdx];
			r = parameterGrid[2][expIdx];
			m = parameterGrid[3][expIdx];
			s = parameterGrid[4][expIdx];
			return VolatilityWithCache(expiries[expIdx], x);
		}


		// Calibration
		////////////////////
		public override void Calibrate(double[] times, double[] forwards, double[][] strikes,
			double[][] impliedVols, int[] atmIdx)
		{
			base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);

			// Log-moneyness needs positive strikes
			double[][] positiveStrikes, positiveQuotes;
			StripNegativeStrikes(strikes, impliedVols, out positiveStrikes, out positiveQuotes);

			// One SVI fit per expiry, each seeded with the previous one
			double[][] parameters = SliceCalibration(calibrator, times, forwards, positiveStrikes,
				positiveQuotes);
			SetCalibratedParameters(times, parameters);
		}
	}


	// SVI slice calibrator
	///////////////////////////////////////////////////////////////////////////
	public class SVICalibrator : SliceCalibrator
	{
		// Constructor
		////////////////////
		public SVICalibrator()
		{
			// Order a, b, r, m, s as in SVIFormula. a and b are variance per year, m and s are in
			// log-moneyness. The start point is a mild smile of about 14% at the money.
			lwBound = new double[5] { -1.0, 0.0, -0.999, -1.0, 0.0001 };
			upBound = new double[5] { 1.0, 5.0, 0.999, 1.0, 2.0 };
			initPoint = new double[5] { 0.01, 0.1, 0.0, 0.0, 0.1 };

			SliceObjective objective = new VolatilitySliceObjective(new ClosedForms.SVIFormula());
			bool checkForwardVariance = true;
			Set(new SVIConstraint(lwBound, upBound), objective, checkForwardVariance, lwBound, upBound,
				initPoint);
		}


		// Optimizer
		////////////////////
		protected override Optimization.Optimizer Optimizer()
		{
			int maxFunctionEvals = 100000;
			int nGenerations = 1000;
			return new Optimization.DifferentialEvolution(maxFunctionEvals, nGenerations,
				5 * nParameters, 0.9, 0.9);
		}
	}


	// SVI slice constraint
	///////////////////////////////////////////////////////////////////////////
	public class SVIConstraint : SliceZeroSurfaceConstraint
	{
		// Total ATM variance of the previous slice
		private double previousVariance;


		// Constructor
		////////////////////
		public SVIConstraint(double[] lwBound_, double[] upBound_, bool deathPenalty_ = true)
			: base(lwBound_, upBound_, deathPenalty_)
		{
		}


		// Satisfied
		////////////////////
		public override bool Satisfied(double[] x)
		{
			bool satisfied = base.Satisfied(x);

			// The lowest variance over all strikes, a + b * s * sqrt(1 - r^2), must not be negative
			if (satisfied)
			{
				satisfied = x[0] + x[1] * x[4] * System.Math.Sqrt(1.0 - x[2] * x[2]) >= 0.0;
			}

			// Total ATM variance must rise from the previous slice
			if (satisfied && checkForwardVariance)
			{
				satisfied = AtmVariance(x) * newT > previousVariance;
			}

			return satisfied;
		}


		// Update
		////////////////////
		public override void Update(double previousT_, double[] previousPoint, double newT_)
		{
			previousT = previousT_;
			newT = newT_;
			if (checkForwardVariance)
			{
				previousVariance = AtmVariance(previousPoint) * previousT;
			}
		}


		// Variance at x = 1, where l = -m
		////////////////////
		private static double AtmVariance(double[] x)
		{
			return x[0] + x[1] * (-x[2] * x[3] + System.Math.Sqrt(x[3] * x[3] + x[4] * x[4]));
		}
	}
}
