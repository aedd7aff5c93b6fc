using ClosedForms = TalriTia.ClosedForms;
using Functions = TalriTia.Maths.Functions;
using Optimization = TalriTia.Maths.Optimization;

namespace TalriTia.Market
{
	// SABR zero surface with one parameter set for every expiry ////////////
	public class GlobalSABRSurface : ZeroSurface
	{

		//**********
		// PROPERTIES
		//**********

		// Fitted parameters rAlpha, beta, nu, rho; rAlpha is alpha on a unit forward
		private double[]  parameters;

		// Calibration control
		private double[]  lwBound   = new double[4] { 0.001, 0.0, 0.0, -0.99 };
		private double[]  upBound   = new double[4] { 2.0, 1.0, 4.0, 0.99 };
		private double[]  initPoint = new double[4] { 0.1, 0.5, 0.5, 0.0 };
		private string    optimizerType = "DE";
		private int       maxIter = 1000;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public GlobalSABRSurface() : base(true)
		{
			type = "GlobalSABR";
		}


		//**********
		// OPERATOR METHODS
		//**********

		// Implied volatility
		////////////////////
		public override double Volatility(double t, double x)
		{
			return ClosedForms.RSABRFormula.Volatility(t, x, parameters[0], parameters[1],
				parameters[2], parameters[3]);
		}


		// Calibration
		////////////////////
		public override void Calibrate(double[] times, double[] forwards, double[][] strikes,
			double[][] impliedVols, int[] atmIdx)
		{
			base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);

			// Moneyness powers need positive strikes
			double[][] newStrikes, newImpliedVols;
			StripNegativeStrikes(strikes, impliedVols, out newStrikes, out newImpliedVols);

			// Each quote's squared error is weighted by its Black vega
			int nTimes = times.Length;
			double[][] vegas = new double[nTimes][];
			for (int i = 0; i < nTimes; i++)
			{
				int nStrikes = newImpliedVols[i].Length;
				vegas[i] = new double[nStrikes];
				for (int j = 0; j < nStrikes; j++)
				{
					vegas[i][j] = ClosedForms.BlackFormula.Vega(forwards[i], newStrikes[i][j],
						newImpliedVols[i][j], times[i]);
				}
			}

			// One parameter set fitted to every expiry at once
			GlobalSABRObjective objective = new GlobalSABRObjective(times, forwards, newStrikes,
				newImpliedVols, vegas);
			Optimization.Fitness fitness = new Optimization.Fitness(objective,
				new Optimization.RangeConstraint(lwBound, upBound), false);
			Optimization.Optimizer optimizer = Optimization.OptimizerFactory.Get(optimizerType,
				maxIter, initPoint.Length);
			optimizer.SetInitializationRange(lwBound, upBound);
			optimizer.SetInitialPopulation(new double[][] { initPoint });
			parameters = optimizer.Minimize(fitness).Coordinate;
		}


		// Fitted parameters in the order alpha, beta, nu, rho
		////////////////////
		public double[] Parameters()
		{
			return parameters.Copy();
		}
	}


	// Global SABR objective
	///////////////////////////////////////////////////////////////////////////
	public class GlobalSABRObjective : Functions.Function
	{
		// Inputs
		private double[]    t;
		private double[]    fwd;
		private double[][]  strike;
		private double[][]  mktIV;
		private double[][]  weight;


		// Constructor
		////////////////////
		public GlobalSABRObjective(double[] t_, double[] fwd_, double[][] strike_,
			double[][] mktIV_, double[][] weight_)
		{
			t = t_;
			fwd = fwd_;
			strike = strike_;
			mktIV = mktIV_;
			weight = weight_;
		}


		// Value
		////////////////////
		public override double Value(double[] x)
		{
			// Sum over all expiries and strikes of weight * (relative vol error)^2
			double sum = 0.0;
			for (int i = 0; i < t.Length; i++)
			{
				for (int j = 0; j < strike[i].Length; j++)
				{
					double marketVol = mktIV[i][j];
					double modelVol = ClosedForms.RSABRFormula.Volatility(t[i], strike[i][j] / fwd[i],
						x[0], x[1], x[2], x[3]);
					double diff = (modelVol - marketVol) / marketVol;
					sum += weight[i][j] * diff * diff;
				}
			}
			return sum;
		}
	}
}
