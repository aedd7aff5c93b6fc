using ClosedForms = TalriTia.ClosedForms;
using Interpolations = TalriTia.Maths.Interpolations;
using Optimization = TalriTia.Maths.Optimization;

namespace TalriTia.Market
{
	// SABR zero surface fitted expiry by expiry ////////////////////////////
	public class SABRSurface : SeparableZeroSurface
	{

		//**********
		// PROPERTIES
		//**********

		// Slice formula in moneyness and its calibrator
		protected ClosedForms.IVolatilityFormula  formula;
		protected SliceCalibrator                 calibrator;

		// Slice parameters [parameter][expiry], their interpolations in time and the cached slice
		private double[][]                        parameterGrid;
		private Interpolations.Interpolation[]    interpolations;
		private double[]                          p;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SABRSurface(string timeDirectionType, string[] typeInterpolation,
			string[] constraintInterpolation) : base(timeDirectionType)
		{
			type = "SABR";

			// Order rAlpha, beta, nu, rho as RSABRFormula takes them. rAlpha is alpha / fwd^(1 -
			// beta), so the surface is read in moneyness alone.
			formula = new ClosedForms.RSABRFormula();
			calibrator = new SABRCalibrator(formula,
				new double[4] { 0.001, 0.0, 0.0, -0.999 },
				new double[4] { 2.0, 1.0, 5.0, 0.999 },
				new double[4] { 0.2, 0.5, 0.5, 0.0 });
			SetInterpolations(typeInterpolation, constraintInterpolation);
		}


		// Constructor for derived SABR forms, which set formula and calibrator themselves
		////////////////////
		protected SABRSurface(string timeDirectionType) : base(timeDirectionType)
		{
		}


		//**********
		// OPERATOR METHODS
		//**********

		// One interpolation and extrapolation in time per parameter
		////////////////////
		protected void SetInterpolations(string[] typeInterpolation, string[] constraintInterpolation)
		{
			int nParameters = calibrator.NumberParameters();
			if (typeInterpolation.Length != nParameters || constraintInterpolation.Length != nParameters)
			{
				throw new System.Exception("Invalid sizes in interpolations in SABR surface");
			}

			interpolations = new Interpolations.Interpolation[nParameters];
			for (int k = 0; k < nParameters; k++)
			{
				interpolations[k] = Interpolations.InterpolationFactory.Get(typeInterpolation[k],
					constraintInterpolation[k]);
			}
			p = new double[nParameters];
		}


		// Set slice parameters, indexed [parameter][expiry]
		////////////////////
		public void SetCalibratedParameters(double[] times, double[][] parameters)
		{
			SetExpiryAxis(times);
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
			for (int k = 0; k < p.Length; k++)
			{
				p[k] = interpolations[k].Interpolate(t);
			}
		}


		// Volatility of the cached slice
		////////////////////
		public override double VolatilityWithCache(double t, double x)
		{
			// The forward is not read: the formula works in moneyness.
			return formula.Volatility(t, x, 1.0, p);
		}


		// Slice at an expiry
		////////////////////
		protected override double CalculateAtExpiry(int expIdx, double x)
		{
			// The fitted node is used as is. It also overwrites the cache.
			for (int k = 0; k < p.Length; k++)
			{
				p[k] = parameterGrid[k][expIdx];
			}
			return VolatilityWithCache(expiries[expIdx], x);
		}


		// Calibration
		////////////////////
		public override void Calibrate(double[] times, double[] forwards, double[][] strikes,
			double[][] impliedVols, int[] atmIdx)
		{
			base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);

			// Moneyness powers need positive strikes
			double[][] positiveStrikes, positiveQuotes;
			StripNegativeStrikes(strikes, impliedVols, out positiveStrikes, out positiveQuotes);

			// One SABR fit per expiry, each seeded with the previous one
			double[][] parameters = SliceCalibration(calibrator, times, forwards, positiveStrikes,
				positiveQuotes);
			SetCalibratedParameters(times, parameters);
		}
	}


	// SABR slice calibrator
	///////////////////////////////////////////////////////////////////////////
	public class SABRCalibrator : SliceCalibrator
	{
		// Constructor
		////////////////////
		public SABRCalibrator(ClosedForms.IVolatilityFormula formula, double[] lwBound_,
			double[] upBound_, double[] initPoint_)
		{
			SliceObjective objective = new VolatilitySliceObjective(formula);
			bool checkForwardVariance = true;
			Set(new SABRConstraint(formula, lwBound_, upBound_), objective, checkForwardVariance,
				lwBound_, upBound_, initPoint_);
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


	// SABR slice constraint
	///////////////////////////////////////////////////////////////////////////
	public class SABRConstraint : SliceZeroSurfaceConstraint
	{
		// Slice formula and total ATM variance of the previous slice
		private ClosedForms.IVolatilityFormula  formula;
		private double                          previousVariance;


		// Constructor
		////////////////////
		public SABRConstraint(ClosedForms.IVolatilityFormula formula_, double[] lwBound_,
			double[] upBound_, bool deathPenalty_ = true) : base(lwBound_, upBound_, deathPenalty_)
		{
			formula = formula_;
		}


		// Satisfied
		////////////////////
		public override bool Satisfied(double[] x)
		{
			bool satisfied = base.Satisfied(x);

			// Total ATM variance must rise from the previous slice
			if (satisfied && checkForwardVariance)
			{
				satisfied = AtmVariance(newT, x) > previousVariance;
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
				previousVariance = AtmVariance(previousT, previousPoint);
			}
		}


		// Total variance at x = 1
		////////////////////
		private double AtmVariance(double t, double[] x)
		{
			double vol = formula.Volatility(t, 1.0, 1.0, x);
			return vol * vol * t;
		}
	}
}
