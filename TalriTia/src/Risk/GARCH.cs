/*
 * Fits a GARCH(1,1)-style variance recursion to a return series and applies it. Two Function
 * objectives let an optimizer fit the reaction and persistence parameters: one by Gaussian
 * likelihood, one by matching the autocorrelation of squared returns at chosen lags.
 * GARCHConstraint keeps the search to pairs with persistence below one and a bounded lag-one
 * autocorrelation. The static GARCH helpers use fitted parameters to forecast volatility, give
 * model autocorrelations and standardise returns. With the normal flag, the reaction coefficient
 * λ(1−ρ) is divided by (1−ρ^n), where n is the number of returns.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Optimization;
using TalriTia.Valuation;

namespace TalriTia.Risk
{
	public class GARCHObjectiveByMLE : Function
	{
		private double[] returns;
		private bool normal;
		private int nReturns;

		public GARCHObjectiveByMLE(double[] returns_, bool normal_)
		{
			returns = returns_.Copy();
			normal = normal_;
			nReturns = returns.Length;
		}

		/// <summary>
		/// Returns the sum of log h_t + u_t/h_t, which is the Gaussian negative log-likelihood
		/// without its constant and factor one half, so lower is better. x is {lambda, rho, mu,
		/// sigma}; sigma is squared, so ±sigma give the same variance.
		/// </summary>
		public override double Value(double[] x)
		{
			if (x.Length != 4)
			{
				throw new Exception("Wrong parameter size in GARCH objective by MLE");
			}

			double lambda = x[0];
			double rho = x[1];
			double mu = x[2];
			double var = x[3] * x[3];

			// Example: lambda 0.1 and rho 0.9 give theta 0.01. With normal and 10 returns, rho^10
			// ≈ 0.349, so theta becomes 0.01/0.651 ≈ 0.0154.
			double theta = lambda * (1 - rho);
			double rho_n = Math.Pow(rho, nReturns);
			
			if (normal)
			{
				theta /= (1.0 - rho_n);
			}

			// This choice of omega makes var the fixed point of the recursion, omega/(1−theta−rho)
			// = var, so the variance reverts to var.
			double omega = (1 - theta - rho) * var;

			double[] u = new double[nReturns];

			for (int t = 0; t < nReturns; t++)
			{
				u[t] = Math.Pow(returns[t] - mu, 2);
			}

			// The first step has no earlier shock, so it starts from var. Each later variance uses
			// the previous variance and the previous squared deviation.
			double h = var; 

			double L = Math.Log(h) + u[0] / h;

			for (int t = 1; t < nReturns; t++)
			{
				h = omega + rho * h + theta * u[t-1];
				L += Math.Log(h) + u[t] / h;
			}

			return L;
		}
	}

	public class GARCHObjectiveByACF : Function
	{
		/// <summary>
		/// Autocorrelations of squared raw returns at each lag in terms, computed once here rather
		/// than on every evaluation.
		/// </summary>
		private double[] mktACF;
		private int[] terms;
		private bool normal;

		private int nReturns;
		private int nTerms;

		public GARCHObjectiveByACF(double[] returns, int[] terms_, bool normal_)
		{
			terms = terms_.Copy();
			normal = normal_;
			nReturns = returns.Length;
			nTerms = terms.Length;

			mktACF = new double[nTerms];

			double[] squaredRet = new double[nReturns];

			for (int t = 0; t < nReturns; t++)
			{
				squaredRet[t] = Math.Pow(returns[t], 2);
			}

			for (int n = 0; n < nTerms; n++)
			{
				mktACF[n] = TalriTia.Maths.Distributions.HistoricalDistribution.AutoCorrelation(squaredRet, terms[n]);
			}
		}

		/// <summary>
		/// Returns the sum over lags of squared gaps between model and market autocorrelation. x[0]
		/// and x[1] go positionally into GARCH.AutoCorrelation's theta and lambda.
		/// </summary>
		public override double Value(double[] x)
		{
			if (x.Length != 2)
			{
				throw new Exception("Wrong parameter size in GARCH objective by ACF");
			}

			double lambda = x[0];
			double rho = x[1];

			double RMSE = 0.0;

			for (int n = 0; n < nTerms; n++)
			{
				double rho_N = mktACF[n];
				double modelACF = GARCH.AutoCorrelation(lambda, rho, normal, nReturns, terms[n]);

				RMSE += Math.Pow(modelACF - rho_N, 2);
			}

			return RMSE;
		}
	}

	public class GARCHConstraint : RangeConstraint
	{
		private bool normal;
		private int nReturns;
		private double rhoMax;

		public GARCHConstraint(double[] lwBound, double[] upBound, bool normal_, int nReturns_, double rhoMax_, bool deathPenalty = true)
			: base(lwBound, upBound, deathPenalty)
		{
			normal = normal_;
			nReturns = nReturns_;
			rhoMax = rhoMax_;
		}

		/// <summary>
		/// Range bounds are checked first. Only when they pass are theta+rho &lt; 0.9999 and
		/// lag-one autocorrelation &lt; rhoMax required. Only x[0] and x[1] are read, so two- and
		/// four-parameter vectors both fit.
		/// </summary>
		public override bool Satisfied(double[] x)
		{
			bool ok = base.Satisfied(x);

			if (ok)
			{
				double lambda = x[0];
				double rho = x[1];
				double lambdaRho = lambda * (1 - rho);

				if (normal)
				{
					lambdaRho /= (1.0 - Math.Pow(rho, nReturns));
				}

				double sum = lambdaRho + rho;
				ok = sum < 0.9999;

				if (ok)
				{
					double sum2 = sum * sum;
					// This is the same lag-one expression as GARCH.AutoCorrelation with nDays 1.
					ok = lambdaRho * (1 - sum2 + lambdaRho * sum) / (1 - sum2 + lambdaRho * lambdaRho) < rhoMax;
				}
			}

			return ok;
		}
	}

	public class GARCHModel
	{
	}

	public class GARCH
	{
		/// <summary>
		/// Closed form of running the variance recursion from sinf² over all n returns. It adds
		/// omega times the geometric sum (1−λ^n)/(1−λ), theta times squared deviations weighted
		/// λ^(n−1−i), and λ^n·sinf². Here lambda is the persistence and theta the reaction.
		/// </summary>
		public static double PredictedVol(double mu, double sinf, double theta, double lambda, bool normalize, double[] returns)
		{
			double sinf2 = sinf * sinf;
			double lambdaTheta = theta * (1 - lambda);

			int n = returns.Length;
			
			double lambdaN = Math.Pow(lambda, n);
			double oneLambdaN = 1 - lambdaN;

			if (normalize)
			{
				lambdaTheta /= oneLambdaN;
			}

			double omega = (1 - lambdaTheta - lambda) * sinf2;
			
			double stepSum = 0.0;
			double lambdaNi = lambdaN;

			for (int i = 0; i < n; i++)
			{
				// Dividing before use gives the first return weight λ^(n−1) and the last weight 1.
				lambdaNi /= lambda;
				stepSum += Math.Pow(returns[i] - mu, 2) * lambdaNi;
			}

			return Math.Sqrt(omega * oneLambdaN / (1 - lambda) + lambdaTheta * stepSum + lambdaN * sinf2);
		}

		public static double AutoCorrelation(double theta, double lambda, bool normalize, int nReturns, int nDays)
		{
			double modelTheta = theta * (1 - lambda);

			if (normalize)
			{
				double rho_n = Math.Pow(lambda, nReturns);
				modelTheta /= (1.0 - rho_n);
			}

			double sum = modelTheta + lambda;
			double sum2 = sum * sum;

			// With s = theta+lambda, the numerator factor expands to 1−θλ−λ² and the denominator
			// to 1−2θλ−λ². Each extra lag multiplies by s. Example: theta 0.1, lambda 0.8 give s
			// 0.9 and lag one 0.1·0.28/0.2 = 0.14; lag 3 gives 0.14·0.81 ≈ 0.113.
			return modelTheta * (1 - sum2 + modelTheta * sum) / 
				   (1 - sum2 + modelTheta * modelTheta) * 
				   Math.Pow(sum, nDays - 1);
		}

		/// <summary>
		/// fitType must be "ACF" or "MLE", otherwise it throws. On exit s holds the volatility
		/// after the last return has entered the recursion.
		/// </summary>
		public static void Residuals(double[] returns, string fitType, double[] parameters, out double[] residuals, out double mu, out double s)
		{
			int n = returns.Length;
			residuals = new double[n];

			double theta;
			double lambda;

			if (fitType == "ACF")
			{
				theta = parameters[0];
				lambda = parameters[1];

				mu = HistoricalDistribution.Moment(returns, 1);
				double var = HistoricalDistribution.Moment(returns, 2);

				s = var * var;
			}
			else if (fitType == "MLE")
			{
				theta = parameters[0];
				lambda = parameters[1];

				mu = parameters[2];
				s = parameters[3] * parameters[3];
			}
			else
			{
				throw new Exception("Invalid fit type in GARCH residuals");
			}

			double lambdaTheta = theta * (1 - lambda);
			double rho_n = Math.Pow(lambda, n);
			
			lambdaTheta /= (1.0 - rho_n);

			double omega = (1 - lambdaTheta - lambda) * s;
			double s2 = s;

			for (int i = 0; i < n; i++)
			{
				// Residual i is scaled by the variance built from returns before i; the next line
				// then folds return i in.
				residuals[i] = (returns[i] - mu) / Math.Sqrt(s2);
				s2 = lambda * s2 + lambdaTheta * Math.Pow(returns[i] - mu, 2) + omega;
			}

			s = Math.Sqrt(s2);
		}
	}
}
