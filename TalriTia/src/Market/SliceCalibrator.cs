/*
 * Provides the pieces for fitting one expiry at a time: SliceCalibrator runs the optimizer on a
 * single slice, SliceObjective subclasses measure weighted squared errors in prices or
 * volatilities, and SliceZeroSurfaceConstraint lets a constraint compare a candidate with the
 * previous slice. Set wires constraint, objective and bounds together and must run before
 * Calibrate. Each Calibrate call computes Black vegas as weights, loads them into the objective,
 * optionally passes the previous point to the constraint, and seeds a fresh optimizer with either
 * the start point or the previous slice's result.
 */
using ClosedForms = TalriTia.ClosedForms;
using Optimization = TalriTia.Maths.Optimization;
using Functions = TalriTia.Maths.Functions;

namespace TalriTia.Market
{
	// Transformation - Slice Mapper //////////////////////////////////
	public abstract class SliceCalibrator
	{

		//**********
		// PROPERTIES
		//**********

		// Calibration control
		private SliceZeroSurfaceConstraint constraint;
		private SliceObjective             objective;
		protected double[]                 lwBound;
		protected double[]                 upBound;
		protected double[]                 initPoint;
		protected int                      nParameters;
		private Optimization.Fitness       fitness;
		/// <summary>
		/// Requested forward-variance check; Calibrate turns it off for the first slice, which has
		/// no predecessor.
		/// </summary>
		private bool                       checkForwardVariance;

		
		//**********
		// PRIVATE METHODS
		//**********

		// Optimizer generator
		/////////////////////
		protected abstract Optimization.Optimizer Optimizer();


		//**********
		// OPERATOR METHODS
		//**********

		// Set
		/////////////////////
		public void Set(SliceZeroSurfaceConstraint constraint_, SliceObjective objective_,
			bool checkForwardVariance_, double[] lwBound_, double[] upBound_, double[] initPoint_)
		{
			checkForwardVariance = checkForwardVariance_;
			constraint = constraint_;
			objective = objective_;
			fitness = new Optimization.Fitness(objective, constraint, false);
			lwBound = lwBound_.Copy();
			upBound = upBound_.Copy();
			initPoint = initPoint_.Copy();
			// The parameter count comes from the lower bounds, so upBound and initPoint need the
			// same length.
			nParameters = lwBound.Length;
		}


		// Slice calibration
		////////////////////
		public virtual double[] Calibrate(double t, double fwd, double[] strikes, double[] impliedVols,
			bool firstTime, double[] previousPoint = null, double previousTime = 0.0)
		{
			// First time do not check forward variance
			if (firstTime)
			{
				constraint.SetCheckForwardVariance(false);
			}
			else
			{
				constraint.SetCheckForwardVariance(checkForwardVariance);
			}

			// Objective
			int nStrikes = impliedVols.Length;
			// Vegas use the market vols and become the objective's weights.
			double[] vegas = new double[nStrikes];
			for (int i = 0; i < nStrikes; i++)
			{
				vegas[i] = ClosedForms.BlackFormula.Vega(fwd, strikes[i], impliedVols[i], t);
			}

			objective.SetData(t, fwd, strikes, impliedVols, vegas);
			// The constraint is given the previous slice's time and point before the optimizer
			// evaluates any candidate.
			if (!firstTime && checkForwardVariance)
			{
				constraint.Update(previousTime, previousPoint, t);
			}

			// Optimization
			Optimization.Optimizer optimizer = Optimizer();
			optimizer.SetInitializationRange(lwBound, upBound);

			// Evaluation counts restart for each slice.
			fitness.ResetEvals();
			if (firstTime)
			{
				optimizer.SetInitialPopulation(new double[][] { initPoint });
			}
			else
			{
				// Later slices start from the previous result, which the caller must supply
				// whenever firstTime is false.
				optimizer.SetInitialPopulation(new double[][] { previousPoint });
			}
			return optimizer.Minimize(fitness).Coordinate;
		}


		// Number parameters
		////////////////////
		public int NumberParameters()
		{
			return nParameters;
		}


		// Scale for optimization
		///////////////////
		protected double[] Scale()
		{
			double[] scaling = new double[nParameters];
			for (int i = 0; i < nParameters; i++)
			{
				// Each scale is a quarter of the bound width; bounds 0 and 2 give 0.5.
				scaling[i] = (upBound[i] - lwBound[i]) / 4.0;
			}
			return scaling;
		}
	}


	// Slice of surface calibrator extensions
	// Possibility to calibrated using prices or volatilities
	///////////////////////////////////////////////////////////////////////////
	public class PriceSliceObjective : SliceObjective
	{
		// Instantiation
		private const bool                  isCall = true;
		private ClosedForms.IPriceFormula   formula;
		private double[]                    strike;
		private double[]                    mktPrice;


		// Constructor
		////////////////////
		public PriceSliceObjective(ClosedForms.IPriceFormula formula_, 
			bool relative_ = true) : base(relative_)
		{
			// Formula
			formula = formula_;
		}


		// Set
		///////////////////
		public override void SetData(double t_, double fwd_, double[] strike_, 
			double[] mktIV_, double[] weight_)
		{
			// Call base function
			base.SetData(t_, fwd_, strike_, mktIV_, weight_);

			// Inputs
			this.strike = strike_.Copy();

			// Calculate prices
			mktPrice = new double[nOptions];
			// Market prices are Black call prices with total deviation vol * sqrt(t); vol 0.2 at t
			// 4 gives 0.4.
			double sqrtTime = System.Math.Sqrt(t);
			for (int i = 0; i < nOptions; i++)
			{
				mktPrice[i] = ClosedForms.BlackFormula.Price(fwd, strike[i],
					mktIV_[i] * sqrtTime, true);
			}
		}


		// Value
		////////////////////
		public override double Value(double[] x)
		{
			double sum = 0.0;
			// Each term is the model call price minus the market price, divided by the market
			// price when relative, then squared and weighted.
			for (int i = 0; i < nOptions; i++)
			{
				// Get inputs
				double optionPrice = mktPrice[i];

				// Calculate price difference
				double impVol = formula.Price(fwd, strike[i], t, true, x) - optionPrice;

				// Apply relative if necessary to target logic
				if (relative) impVol /= optionPrice;

				// Sum
				sum += weight[i] * System.Math.Pow(impVol, 2.0);
			}

			return sum;
		}
	}


	// IV slice calibration objective
	///////////////////////////////////////////////////////////////////////////
	public class VolatilitySliceObjective : SliceObjective
	{
		// Instantiation
		private ClosedForms.IVolatilityFormula   formula;
		private double[]                         moneyness;
		private double[]                         mktIV;


		// Constructor
		////////////////////
		public VolatilitySliceObjective(ClosedForms.IVolatilityFormula formula_, 
			bool relative_ = true) : base(relative_)
		{
			// Formula
			this.formula = formula_;
		}


		// Set
		///////////////////
		public override void SetData(double t_, double fwd_, double[] strike_, 
			double[] mktIV_, double[] weight_)
		{
			// Call base function
			base.SetData(t_, fwd_, strike_, mktIV_, weight_);

			// Inputs
			this.mktIV = mktIV_.Copy();

			// Moneyness
			moneyness = new double[nOptions];
			// Moneyness is strike over forward; strike 110 at forward 100 gives 1.1.
			for (int i = 0; i < nOptions; i++)
			{
				moneyness[i] = strike_[i] / fwd;
			}
		}


		// Value
		////////////////////
		public override double Value(double[] x)
		{
			double sum = 0.0;
			// Each term is the model volatility at that moneyness minus the market vol, divided by
			// the market vol when relative, then squared and weighted.
			for (int i = 0; i < nOptions; i++)
			{
				// Get inputs
				double impliedVol = mktIV[i];

				// Calculate volatility
				double volatility = formula.Volatility(t, moneyness[i], fwd, x) - impliedVol;

				// Apply relative if necessary to target logic
				if (relative) volatility /= impliedVol;

				// Sum
				sum += weight[i] * System.Math.Pow(volatility, 2.0);
			}

			return sum;
		}
	}


	// Base slice calibrator objective
	///////////////////////////////////////////////////////////////////////////
	public abstract class SliceObjective : Functions.Function
	{
		//**********
		// PROPERTIES
		//**********

		// Input values
		protected bool    relative;
		protected double  t;
		protected double  fwd;
		protected double[] weight;
		protected int      nOptions;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SliceObjective(bool relative_ = true)
		{
			relative = relative_;
		}


		//**********
		// OPERATORS
		//**********

		// Initialization data
		///////////////////
		public virtual void SetData(double t_, double fwd_, double[] strike_, 
			double[] mktIV_, double[] weight_)
		{
			// Derived SetData methods call this first because their loops read nOptions, t and fwd
			// set here.
			t = t_;
			fwd = fwd_;
			weight = weight_.Copy();
			nOptions = mktIV_.Length;
			// nOptions is the vol count; strikes or weights of another length throw.
			if (strike_.Length != nOptions || weight.Length != nOptions)
			{
				throw new System.Exception("Inconsistent sizes in objective function");
			}
		}
	}


	// Slice zero surface constraint
	///////////////////////////////////////////////////////////////////////////
	public abstract class SliceZeroSurfaceConstraint : ZeroSurfaceConstraint
	{
		//**********
		// PROPERTIES
		//**********

		// Previous parameters
		protected double previousT;
		protected double newT;


		//**********
		// OPERATORS
		//**********

		// Update
		///////////////////
		public abstract void Update(double previousT_, double[] previousPoint_, double newT_);


		//**********
		// INSTANTIATION
		//**********
		
		// Constructor
		////////////////////
		public SliceZeroSurfaceConstraint(double[] lwBound_, double[] upBound_, 
			bool deathPenalty_ = true) : base(lwBound_, upBound_, deathPenalty_)
		{
		}
	}


	// Zero surface constraint class
	/////////////////////////////////////////////////////////////////////////////////
	public abstract class ZeroSurfaceConstraint : Optimization.RangeConstraint
	{
		// Properties
		protected bool checkForwardVariance;


		// Constructor
		////////////////////
		public ZeroSurfaceConstraint(double[] lwBound_, double[] upBound_, 
			bool deathPenalty_ = true) : base(lwBound_, upBound_, deathPenalty_)
		{
			// Off by default; SliceCalibrator switches it on or off for each slice.
			checkForwardVariance = false;
		}


		// Set check forward variance
		////////////////////
		public void SetCheckForwardVariance(bool checkForwardVariance_)
		{
			checkForwardVariance = checkForwardVariance_;
		}
	}
}
