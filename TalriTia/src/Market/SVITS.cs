/*
 * Calibrates a term-structure SVI surface in one global optimization: a single parameter vector
 * covers every expiry, and a converter maps it, for any time t, to the five slice values a, b, r,
 * m, s. Calibrate strips non-positive strikes, weights each quote by its Black vega, hands the
 * data to SVITSObjective, minimizes under the constraint, then stores the best vector. Cache(t)
 * later turns that stored vector into the slice fields for one time, so SetParameters or Calibrate
 * must run before it. Subclasses must fill objective, constraint, fitness, bounds, start point,
 * optimizer type and iteration count.
 */
using TalriTia.ClosedForms;
using TalriTia.Maths.Optimization;

namespace TalriTia.Market {

	// Time-dependent, error-based SVI
	public class SVITS : SVISurface
	{

		//**********
		// PROPERTIES
		//**********

		// Surface parameter mapper
		protected SVIConverter converter;

		// Calibration control
		private double[]             parameters;
		/// <summary>
		/// Calibrate reads objective, fitness, optimizerType, maxIter, lwBound, upBound and
		/// initPoint, none of which has a value until a subclass constructor sets it.
		/// </summary>
		protected SVITSObjective      objective;
		protected ZeroSurfaceConstraint constraint;
		protected Fitness            fitness;
		protected string             optimizerType;
		protected int                maxIter;
		protected double[]           lwBound;
		protected double[]           upBound;

		// We force the starting points
		protected double[] initPoint;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVITS(SVIConverter converter_) : 
			base("FUNCTIONAL", converter_.CalculableAtZero())
		{
			converter = converter_;
		}


		//**********
		// OPERATOR METHODS
		//**********

		// Set parameters
		////////////////////
		public void SetParameters(double[] parameters_)
		{
			parameters = parameters_.Copy();
		}


		// Cache method
		////////////////////
		public override void Cache(double t)
		{
			// Fills the inherited slice fields for time t from the stored vector; parameters stays
			// null until SetParameters or Calibrate has run.
			converter.Convert(t, parameters, out a, out b, out r, out m, out s);
		}


		//**********
		// CALIBRATE
		//**********

		// Calibration
		////////////////////
		public override void Calibrate(double[] times, double[] forwards, double[][] strikes, double[][] impliedVols, int[] atmIdx)
		{
			// Base operation
			base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);

			// Strip negative strike case from the method during the time of testing
			StripNegativeStrikes(strikes, impliedVols, out double[][] newStrikes, out double[][] newImpliedVols);

			// Define objection and optimize
			int nTimes  = times.Length;
			// vegas[i][j] is the Black vega of the j-th kept quote at expiry i and becomes its
			// weight in the objective, so high-vega quotes count more in the squared-error sum.
			double[][] vegas = new double[nTimes][];
			double[] xstar;

			for (int i = 0; i < nTimes; i++)
			{
				double time = times[i];
				int nStrikes = newImpliedVols[i].Length;
				double[] vegasOneExp = new double[nStrikes];
				for (int j = 0; j < nStrikes; j++)
				{
					vegasOneExp[j] = BlackFormula.Vega(forwards[i], newStrikes[i][j], newImpliedVols[i][j], time);
				}
				vegas[i] = vegasOneExp;
			}
			// The objective gets the stripped strikes and vols, so the quotes dropped above never
			// enter the fit.
			objective.SetData(times, forwards, newStrikes, newImpliedVols, vegas);

			// A new optimizer is built on every call, sized by the converter's parameter count,
			// searching within lwBound..upBound and seeded with initPoint as its only given
			// starting member.
			Optimizer optimizer = OptimizerFactory.Get(optimizerType, maxIter,
				converter.NumberParameters());
			optimizer.SetInitializationRange(lwBound, upBound);
			optimizer.SetInitialPopulation(new double[][] { initPoint });
			// Coordinate is the best point found; it replaces the stored parameters.
			xstar = optimizer.Minimize(fitness).Coordinate;

			SetParameters(xstar);
		}
	}


	// SVI TS Objective
	///////////////////////////////////////////////////////////////////////////
	public class SVITSObjective : Maths.Functions.Function
	{
		//**********
		// PROPERTIES
		//**********

		// Inputs
		private SVIConverter converter;
		/// <summary>
		/// When true each volatility error is divided by the market volatility before squaring.
		/// </summary>
		private bool         relative;
		private double[]     t;
		private double[]     fwd;
		private double[][]   strike;
		private double[][]   mktIV;
		private double[][]   weight;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVITSObjective(SVIConverter converter_, bool relative_)
		{
			relative  = relative_;
			converter = converter_; 
		}


		//**********
		// OPERATORS
		//**********

		// Set important data
		////////////////////
		public void SetData(double[] t_, double[] fwd_, double[][] strike_, 
			double[][] mktIV_, double[][] weight_)
		{
			t      = t_.Copy();
			fwd    = fwd_.Copy();
			strike = strike_.Copy();
			mktIV  = mktIV_.Copy();
			weight = weight_.Copy();

			int nTimes = fwd.Length;
			// Checks the expiry count of all five inputs, and for the first expiry only that vols,
			// strikes and weights have equal length.
			if (t.Length != nTimes || strike.Length != nTimes || mktIV.Length != nTimes ||
				weight.Length != nTimes || mktIV[0].Length != strike[0].Length ||
				mktIV[0].Length != weight[0].Length) 
			{
				throw new System.Exception("Invalid sizes in term-structure SVI objective");
			}			
		}
		
		// Value
		////////////////////
		public override double Value(double[] x)
		{
			// Sums weight * diff^2 over every expiry and quote; for example market 0.20, model
			// 0.22 and relative gives diff 0.02 / 0.20 = 0.1, adding 0.01 times that quote's vega.
			double sum = 0.0;
			for (int i = 0; i < t.Length; i++)
			{
				double[] ivSlice     = mktIV[i];
				double[] strikeSlice = strike[i];
				double[] weightSlice = weight[i];
				double   timeSlice   = t[i];
				double   fwdSlice    = fwd[i];

				// Conversion
				converter.Convert(timeSlice, x, out double a, 
					out double b, out double r, out double m, out double s);

				// The slice values come from one Convert call per expiry and serve all its
				// strikes; the converters in these files throw for times below 1e-12.
				for (int j = 0; j < strikeSlice.Length; j++)
				{
					// Model variance
					double marketVol = ivSlice[j];
					// The SVI formula takes moneyness strike / forward, not the absolute strike.
					double modelImpVol = SVIFormula.Volatility(timeSlice, 
						strikeSlice[j] / fwdSlice, a, b, r, m, s);
					double diff = modelImpVol - marketVol;
					if (relative) diff /= marketVol;

					// Update goal function
					sum += weightSlice[j] * (diff * diff);
				}
			}

			// Return final result
			return sum;
		}
	}
}
