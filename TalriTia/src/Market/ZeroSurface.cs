/*
 * Base class for option volatility surfaces in moneyness x = strike / forward. Volatility,
 * ForwardPrice and ImpliedVolatility call one another in a cycle, so a subclass must override
 * Volatility or ForwardPrice; the other methods derive finite-difference slopes, total-variance
 * rates, the strike density, the cumulative distribution and its inverse from whichever one it
 * supplies. Calibrate only records the inputs in a report when reporting is on, SliceCalibration
 * fits expiries in order with each started from the previous result, and helpers strip
 * non-positive strikes and convert strike scales.
 */
using Distributions = TalriTia.Maths.Distributions;
using Solvers = TalriTia.Maths.Solvers;
using Functions = TalriTia.Maths.Functions;
using ClosedForms = TalriTia.ClosedForms;
using Collections = System.Collections.Generic;

namespace TalriTia.Market
{
	// Zero coupon option surface base class ///////////////////////////////
	public abstract class ZeroSurface
	{

		//**********
		// PROPERTIES
		//**********

		// Surface control properties
		protected bool            calculableAtZero;
		protected int             localVolMethod;
		protected string          type;
		protected bool            outputReport;
		protected SurfaceReport   report;
		/// <summary>
		/// Times closer to zero than this are rejected by Density and CumulativeInverse.
		/// </summary>
		private   double          timeEpsilon = 1.0e-6;
		/// <summary>
		/// When true, VolatilityWithCache calls Volatility directly; when false it prices through
		/// ForwardPriceWithCache and inverts, and those two methods then call each other unless a
		/// subclass overrides one.
		/// </summary>
		protected bool            modelVol = true;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public ZeroSurface(bool calculableAtZero_ = true, int localVolMethod_ = 0)
		{
			calculableAtZero = calculableAtZero_;
			localVolMethod   = localVolMethod_;
		}


		//**********
		// OPERATOR METHODS
		//**********

		// Set output report
		////////////////////
		public void SetOutputReport(bool output)
		{
			outputReport = output;
		}


		// Implied volatility
		////////////////////
		public virtual double Volatility(double t, double x)
		{
			return ImpliedVolatility(t, x);
		}


		// Price
		////////////////////
		public virtual double ForwardPrice(double t, double x, double fwd, bool isCall)
		{
			double vol = Volatility(t, x);
			// Strike is fwd * x and the Black total deviation is vol * sqrt(t); x 1.1 with fwd 100
			// prices the 110 strike.
			return ClosedForms.BlackFormula.Price(fwd, fwd * x, vol * System.Math.Sqrt(t), isCall);
		}


		// Implied volatility
		////////////////////
		protected double ImpliedVolatility(double t, double x)
		{
			bool isCall = true;
			double fwd = 1.0;
			
			// A unit forward makes the strike equal the moneyness x; the resulting price is
			// inverted back to a Black volatility.
			double forwardPrice = ForwardPrice(t, x, fwd, isCall);
			return ClosedForms.BlackFormula.ImpliedVolatility(forwardPrice,
				fwd, fwd * x, t, isCall, 0.0, 10.0, 1000000, 1.0e-7);
		}

		// Instantaneous variance
		////////////////////
		public virtual double DVarianceDt(double ts, double te, double x)
		{
			// Test the direction
			double expTheta = Volatility(te, x);
			// Returns the change in total variance vol^2 * t per unit time between ts and te,
			// which must differ; vol 0.2 at ts 1 and 0.21 at te 2 give (0.0882 - 0.04) / 1 =
			// 0.0482.
			double startTheta = Volatility(ts, x);

			// Dtheta^2/Dt
			return (expTheta * expTheta * te - startTheta * startTheta * ts) / (te - ts);
		}

		// Instantaneous component to calculate dTheta/Dk
		////////////////////
		public virtual double DVolatilityDx(double t, double x)
		{
			// Step
			double step = 0.001;

			// Check bounds
			if (x - step < 0)
			{
				// Below the step, x - step would be a negative moneyness.
				throw new System.Exception("Negative strike in numerical 1st differential of " + 
					"implied volatility");
			}

			// First derivative
			double thetaForward = Volatility(t, x + step);
			double thetaBackward = Volatility(t, x - step);
			// Central difference with step 0.001 on each side.
			return (thetaForward - thetaBackward) / (2.0 * step);
		}


		// Instantaneous component to calculate dTheta/Dk
		////////////////////
		public virtual double D2VolatilityDx2(double t, double x)
		{
			// Step
			double step = 0.001;
			// Uses h = 0.002, so the result is (v(x + h) - 2 v(x) + v(x - h)) / h^2 and x must be
			// at least 0.002.
			double step2 = 2.0 * step;

			// Check bounds
			if (x - step2 < 0)
			{
				throw new System.Exception("Negative strike in numerical 2nd differential of " +
					"implied volatility");
			}

			// Second derivative
			double thetaSlice = Volatility(t, x);
			double thetaForward = (Volatility(t, x + step2) - thetaSlice) / step2;
			double thetaBackward = (thetaSlice - Volatility(t, x - step2)) / step2;
			return (thetaForward - thetaBackward) / step2;
		}


		// Coherent quantities for local volatility
		/////////////////////
		public virtual void Differentiate(double ts, double te, double x,
			out double theta, out double dVarDt, out double dThetaDx,
			out double d2ThetaDx2)
		{
			// Implied volatility slice
			theta = Volatility(ts, x);

			// Inputs for local volatility
			dVarDt = DVarianceDt(ts, te, x);
			// All three strike quantities are taken at ts; only the variance rate uses te.
			dThetaDx = DVolatilityDx(ts, x);
			d2ThetaDx2 = D2VolatilityDx2(ts, x);
		}


		// Densities
		////////////////////
		public virtual double Density(double t, double fwd, double strike)
		{
			// Check input
			if (System.Math.Abs(t) < timeEpsilon)
			{
				throw new System.Exception("Probability density cannot be calculated at t = 0");
			}

			// gtilde and gtilde2 are the first and second strike slopes of the volatility scaled
			// by x and x^2.
			double x = strike / fwd;
			double sqrtTime = System.Math.Sqrt(t);
			double sigmaSqrtTime = Volatility(t, x) * sqrtTime;
			double gtilde = x * DVolatilityDx(t, x);
			double gtilde2 = x * x * D2VolatilityDx2(t, x);

			// Check flat result 
			if (sigmaSqrtTime.EqualTo(0.0, 1.0e-13))
			{
				// A zero total deviation would divide by zero in d.
				throw new System.Exception("Probability density cannot be calculated at " + 
					"standard deviation 0");
			}
			else if (x.EqualTo(0.0, 1.0e-13) || x < 0)
			{
				return 0.0;
			}

			// d is -ln(x) / (sigma sqrt t) - sigma sqrt t / 2; at x 1 and sigma sqrt t 0.2 it is
			// -0.1.
			double d = -System.Math.Log(x) / sigmaSqrtTime - 0.5 * sigmaSqrtTime;
			double sqrtTimeD = (d + sigmaSqrtTime) * sqrtTime;
			double gaussian = System.Math.Exp(-0.5 * d * d) / System.Math.Sqrt(2 * System.Math.PI);
			double bracket1 = 1.0 + sqrtTimeD * gtilde;
			double bracket2 = gtilde2 - sqrtTimeD * gtilde * gtilde +
				bracket1 * bracket1 / (sigmaSqrtTime * sqrtTime);

			return sqrtTime * gaussian * bracket2 / strike;
		}


		// Do call price cumulative moneyness distribution
		////////////////////
		public virtual double Cumulative(double t, double fwd, double strike)
		{
			double x = strike / fwd;

			double theta = Volatility(t, x);

			// Dependencies
			double sqrtTime = System.Math.Sqrt(t);
			double sigmaSqrtTime = theta * sqrtTime;
			double d = -System.Math.Log(x) / sigmaSqrtTime - 0.5 * sigmaSqrtTime;
			double gtilde = DVolatilityDx(t, x);

			// Normal
			Distributions.NormalDistribution normal = new Distributions.NormalDistribution();
			// Returns 1 - N(d) + phi(d) * x * sqrt(t) * dvol/dx; with a flat smile the last term
			// vanishes, so x 1 and sigma sqrt t 0.2 give 1 - N(-0.1) ≈ 0.540.
			double cumvalue = normal.Density(d) * x * sqrtTime * gtilde -
				normal.Cumulative(d) + 1.0;
			return cumvalue;
		}


		// Cumulative inverse
		////////////////////
		public virtual double CumulativeInverse(double t, double p)
		{
			// Checks
			if (t.EqualTo(0.0, timeEpsilon))
			{
				throw new System.Exception("Cumulative inverse at t = 0 is not defined for " +
					"implied volatility");
			}
			else if (p.EqualTo(0.0, 1.0e-10))
			{
				// Probabilities within 1e-10 of zero map to moneyness 0 without a solve.
				return 0.0;
			}

			// The function fixes a unit forward, so the solver works directly in moneyness.
			CumulativeFunction cumula = new CumulativeFunction(this, t);
			Solvers.ZBrent solver = new Solvers.ZBrent(1e-6, 100, 1000000, 1.0e-9);
			return solver.Solve(cumula, p);
		}


		// Was this option calculable at T = 0?
		////////////////////
		public bool CalculableAtZero()
		{
			return calculableAtZero;
		}


		// Local volatility calculation method
		////////////////////
		public int LocalVolMethod()
		{
			return localVolMethod;
		}


		// Cache method
		////////////////////
		public virtual void Cache(double t)
		{

		}


		// Volatility cache
		////////////////////
		public virtual double VolatilityWithCache(double t, double x)
		{
			// Special case
			if (modelVol)
			{
				return Volatility(t, x);
			}

			// Slow general case
			else
			{
				bool isCall = true;
				double f = 1.0;
				// Same unit-forward pricing and inversion as ImpliedVolatility, but through the
				// cached price.
				return ClosedForms.BlackFormula.ImpliedVolatility(
					ForwardPriceWithCache(t, x, f, isCall),
					f, f * x, t, isCall, 0.0, 10.0, 1000000, 1.0e-7);
			}
		}


		// Price cache
		////////////////////
		public virtual double ForwardPriceWithCache(double t, double x, double f, bool isCall)
		{
			double vol = VolatilityWithCache(t, x);
			return ClosedForms.BlackFormula.Price(f, f * x, vol * System.Math.Sqrt(t), isCall);
		}


		// Slice of surface calibration method
		////////////////////
		protected double[][] SliceCalibration(SliceCalibrator calibrator, double[] times, 
			double[] forwards, double[][] strikes, double[][] impliedVols)
		{
			// Depdencies
			int nTimes = times.Length;
			// xstar carries each slice's result into the next call as its starting point.
			double[] xstar = null;
			int nParameters = calibrator.NumberParameters();
			double[][] parameters = new double[nParameters][];
			// The result is indexed [parameter][expiry], so each row is one parameter's term
			// structure.
			parameters = parameters.SetSize(nTimes);

			// Optimize each slice
			for (int i = 0; i < nTimes; i++)
			{
				// Inputs
				double time = times[i];
				double fwd = forwards[i];
				double[] impliedVolSlice = impliedVols[i];

				// Treat first time seperately
				if (i == 0)
				{
					// The first expiry starts from the calibrator's own start point and skips the
					// forward-variance check.
					xstar = calibrator.Calibrate(time, fwd, strikes[i], impliedVolSlice, true);
				}
				else
				{
					// Later expiries pass the previous result and previous expiry time, so times
					// are taken in the given order.
					xstar = calibrator.Calibrate(time, fwd, strikes[i], impliedVolSlice, false, xstar, times[i - 1]);
				}

				// Push into parameter matrix
				for (int j = 0; j < nParameters; j++)
				{
					parameters[j][i] = xstar[j];
				}
			}

			return parameters;
		}


		// Calibration
		////////////////////
		public virtual void Calibrate(double[] expiryTimes, double[] forwards, 
			double[][] strikes, double[][] impliedVols, int[] atmIdx)
		{
			// Report inputs
			if (outputReport)
			{
				// Surface
				report = new SurfaceReport();
				// Records the model type and each expiry's time, forward and quotes; Parameters is
				// not filled here, and nothing happens when reporting is off.
				report.Model = type;

				// Expiries
				int nTimes = expiryTimes.Length;
				ExpiryCalibrationReport[] expiryReports = new ExpiryCalibrationReport[nTimes];
				for (int i = 0; i < nTimes; i++)
				{
					// Expiry quantities
					ExpiryCalibrationReport expReport = new ExpiryCalibrationReport();
					expReport.ExpiryTime = expiryTimes[i];
					expReport.Forward = forwards[i];

					// Market options
					int nStrikes = strikes[i].Length;
					MarketOption[] options = new MarketOption[nStrikes];
					for (int j = 0; j < nStrikes; j++)
					{
						MarketOption option = new MarketOption();

						option.Strike = strikes[i][j];
						option.Volatility = impliedVols[i][j];

						options[j] = option;
					}
					expReport.MarketOptions = options;

					expiryReports[i] = expReport;
				}
				report.ExpiryReports = expiryReports;
			}
		}


		// Strip negative strikes from
		///////////////////
		protected void StripNegativeStrikes(double[][] iStrikes, double[][] iVols, 
			out double[][] oStrikes, out double[][] oVols)
		{
			int nTimes = iStrikes.Length;
			oStrikes = new double[nTimes][];
			oVols = new double[nTimes][];

			// Iterate on each time
			for (int i = 0; i < nTimes; i++)
			{
				// Get a list of all positive strikes
				Collections.List<double> storeStrikes = new Collections.List<double>();
				Collections.List<double> storeIVs = new Collections.List<double>();
				for (int j = 0; j < iStrikes[i].Length; j++)
				{
					// Keeps strikes above 1e-8 with their vols in the original order; zero and
					// negative strikes are dropped.
					if (iStrikes[i][j] > 0.00000001)
					{
						storeStrikes.Add(iStrikes[i][j]);
						storeIVs.Add(iVols[i][j]);
					}
				}

				// An expiry left with no strikes throws rather than yielding an empty slice.
				if (storeStrikes.Count < 1)
				{
					throw new System.Exception("No positive strike option to fit to");
				}

				// Move work lists to final arrays
				oStrikes[i] = storeStrikes.ToArray();
				oVols[i] = storeIVs.ToArray();
			}
		}

		// The same, with each expiry's ATM index moved to where its strike stands after stripping
		protected void StripNegativeStrikes(double[][] iStrikes, double[][] iVols, int[] iAtmIdx,
			out double[][] oStrikes, out double[][] oVols, out int[] oAtmIdx)
		{
			StripNegativeStrikes(iStrikes, iVols, out oStrikes, out oVols);
			oAtmIdx = new int[iAtmIdx.Length];
			// Array.IndexOf returns the first kept strike equal to the old ATM strike, or -1 if
			// that strike was dropped; strikes -1, 0.5, 1 with ATM index 2 become 0.5, 1 with
			// index 1.
			for (int i = 0; i < iAtmIdx.Length; i++)
				oAtmIdx[i] = System.Array.IndexOf(oStrikes[i], iStrikes[i][iAtmIdx[i]]);
		}


		// Surface calibration report
		////////////////////
		public SurfaceReport Report()
		{
			// Throws unless SetOutputReport(true) was called; before Calibrate the report is still
			// null.
			if (outputReport)
			{
				return report;
			}
			else
			{
				throw new System.Exception("Reporting not set for chosen surface");
			}
		}
	}


	// Surface report class
	///////////////////////////////////////////////////////////////////////////
	public class SurfaceReport
	{
		// Post-calibration report
		public string                     ID                    { get; set; }
		public string                     Model                 { get; set; }
		public ExpiryCalibrationReport[]  ExpiryReports         { get; set; }
	}


	// Expiry calibration report
	///////////////////////////////////////////////////////////////////////////
	public class ExpiryCalibrationReport
	{
		public double                    ExpiryTime         { get; set; }
		public double                    Forward            { get; set; }
		public MarketOption[]            MarketOptions      { get; set; }
		public SurfaceParameter[]        Parameters         { get; set; }
	}


	// Surface parameter
	///////////////////////////////////////////////////////////////////////////
	public class SurfaceParameter
	{
		public string                    Name               { get; set; }
		public double                    Value              { get; set; }
	}


	// Market option
	///////////////////////////////////////////////////////////////////////////
	public class MarketOption
	{
		public double                    Strike              { get; set; }
		public double                    Volatility          { get;set;  }
	}


	// Strike scale converter
	///////////////////////////////////////////////////////////////////////////
	public class StrikeScaleConverter
	{
		// Absolute to moneyness
		////////////////////
		public static double[][] AbsoluteToMoneyness(double[] times, double[] forwards, 
			double[][] inputStrikes)
		{
			// times only sets the expiry count; forwards and inputStrikes need at least that many
			// entries.
			int nTimes = times.Length;
			double[][] outputStrikes = new double[nTimes][];

			for (int i = 0; i < nTimes; i++)
			{
				int nStrikes = inputStrikes[i].Length;
				double fwd = forwards[i];
				double[] strikeAtT = new double[nStrikes];
				for (int j = 0; j < nStrikes; j++)
				{
					// Strike 110 with forward 100 gives moneyness 1.1.
					strikeAtT[j] = inputStrikes[i][j] / fwd;
				}
				outputStrikes[i] = strikeAtT;
			}

			return outputStrikes;
		}


		// Moneyness to absolute
		////////////////////
		public static double[][] MoneynessToAbsolute(double[] times, double[] forwards,
			double[][] inputStrikes)
		{
			int nTimes = times.Length;
			double[][] outputStrikes = new double[nTimes][];

			for (int i = 0; i < nTimes; i++)
			{
				int nStrikes = inputStrikes[i].Length;
				double fwd = forwards[i];
				double[] strikeAtT = new double[nStrikes];
				for (int j = 0; j < nStrikes; j++)
				{
					// Moneyness 1.1 with forward 100 gives strike 110.
					strikeAtT[j] = inputStrikes[i][j] * fwd;
				}
				outputStrikes[i] = strikeAtT;
			}

			return outputStrikes;
		}


		// Moneyness to log-moneyness
		////////////////////
		public static double[][] MoneynessToLogMoneyness(double[][] inputStrikes)
		{
			int nTimes = inputStrikes.Length;
			double[][] outputStrikes = new double[nTimes][];

			for (int i = 0; i < nTimes; i++)
			{
				int nStrikes = inputStrikes[i].Length;
				double[] strikeAtT = new double[nStrikes];
				for (int j = 0; j < nStrikes; j++)
				{
					// Natural log of moneyness, so every value must be positive.
					strikeAtT[j] = System.Math.Log(inputStrikes[i][j]);
				}
				outputStrikes[i] = strikeAtT;
			}

			return outputStrikes;
		}


		// Moneyness to scaled log-moneyness
		////////////////////
		public static double[][] MoneynessToScaledLogMoneyness(double[] times, double[][] inputStrikes)
		{
			int nTimes = times.Length;
			double[][] outputStrikes = new double[nTimes][];

			for (int i = 0; i < nTimes; i++)
			{
				int nStrikes = inputStrikes[i].Length;
				// The value is sqrt(t), so each log-moneyness is divided by sqrt(t); moneyness 1.1
				// at t 4 gives 0.0953 / 2 ≈ 0.048.
				double invSqrtTime = System.Math.Sqrt(times[i]);
				double[] strikeAtT = new double[nStrikes];
				for (int j = 0; j < nStrikes; j++)
				{
					strikeAtT[j] = System.Math.Log(inputStrikes[i][j]) / invSqrtTime;
				}
				outputStrikes[i] = strikeAtT;
			}

			return outputStrikes;
		}
	}


	// Cumulative function
	/////////////////////////////////////////////////////////////////////////////////
	class CumulativeFunction : Functions.Function
	{
		// Input parameters
		ZeroSurface surface;
		private double t;


		// Constructor
		////////////////////
		public CumulativeFunction(ZeroSurface surface_, double t_)
		{
			surface = surface_;
			t = t_;
		}


		// Value
		////////////////////
		public override double Value(double x)
		{
			// Transform into moneyness
			if (x.EqualTo(0.0, 1.0e-10))
			{
				// Zero moneyness returns 0 before Cumulative would take its logarithm.
				return 0;
			}

			// With a unit forward, x is passed as both strike and moneyness.
			return surface.Cumulative(t, 1.0, x);
		}
	}
}
