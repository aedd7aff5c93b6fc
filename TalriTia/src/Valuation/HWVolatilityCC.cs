namespace TalriTia.Valuation
{
	using System;

	/// <summary>
	/// Constant mean reversion a and volatility sigma. SetMeanReversion must run before evaluation,
	/// since taylorExpand is set only there.
	/// </summary>
	public class HWVolatilityCC : HWVolatility
	{
		// Main deterministic volatility parameters
		private double a, sigma;
		private double sigma2; // pre-calculated squared sigma

		// To avoid precision errors for low enough values of 'a'
		private bool taylorExpand;

		// Simple mutators
		public virtual void SetMeanReversion(double a_)
		{
			a = a_;
			// The threshold is tested once here, so each formula below can branch on the flag.
			taylorExpand = Math.Abs(a) < taylorThreshold;
		}

		public virtual void SetVolatility(double sigma_)
		{
			sigma = sigma_;
			sigma2 = sigma * sigma;
		}

		// Simple accessors
		public override double MeanReversion(double t)
		{
			return a;
		}

		public override double[] TimeGrid()
		{
			throw new Exception("Constant Hull-White volatility does not have a time grid");
		}

		public override double VarRate(double ts, double te)
		{
			// To get the total variance, just take te = T (from zero)
			double a2 = 2.0 * this.a;
			// b is the integral of exp(2a(u - te)) over [ts, te]. For example, a = 0.05, ts = 0
			// and te = 1 give (1 - e^-0.1) / 0.1 ≈ 0.9516.
			double b = taylorExpand ? te - ts : (1.0 - Math.Exp(a2 * (ts - te))) / a2;
			return this.sigma2 * b;
		}

		public override double B(double t, double T)
		{
			// For example, a = 0.1, t = 0 and T = 5 give (1 - e^-0.5) / 0.1 ≈ 3.935.
			return taylorExpand ? T - t : (1.0 - Math.Exp(this.a * (t - T))) / this.a;
		}

		public override double E(double t)
		{
			return Math.Exp(this.a * t);
		}

		public override double Convexity(double t)
		{
			double b = this.B(0.0, t);
			// Half the squared bond volatility from 0 to t.
			return 0.5 * sigma2 * b * b;
		}

		public override double IntVolBond(double T1, double T2, double T3)
		{
			// Compute int s(u) B(u,T3) du from T1 to T2
			double tx = T3 - T1;
			double ty = T3 - T2;

			if (taylorExpand) return 0.5 * this.sigma * (T2 - T1) * (tx + ty);
			else return this.sigma / this.a * (T2 - T1 - (Math.Exp(-this.a * ty) - Math.Exp(-this.a * tx)) / this.a);
		}

		public override double IntVolBond2(double T1, double T2, double T3)
		{
			// Compute int s(u)^2 B(u,T3)^2 du from T1 to T2
			double tx = T3 - T1;
			double ty = T3 - T2;

			if (taylorExpand) return this.sigma * this.sigma * (tx * tx * tx - ty * ty * ty) / 3.0;
			else
			{
				double sa = this.sigma / this.a;
				double a2 = 2.0 * this.a;
				return sa * sa * (T2 - T1 - 2.0 * (Math.Exp(-this.a * ty) - Math.Exp(-this.a * tx)) / this.a +
					(Math.Exp(-a2 * ty) - Math.Exp(-a2 * tx)) / a2);
			}
		}

		public override double SigmaTildaInt(double t)
		{
			// recursive for CT
			return this.sigma * this.IntE(0, t, 1);
		}

		public override double SigmaTildaIntInc(double ts, double te)
		{
			return this.SigmaTildaInt(te) - this.SigmaTildaInt(ts);
		}

		public override double IntEm1SigmaTildaInt(double t)
		{
			// performs better for constant volatility
			double res;
			if (taylorExpand) res = 0.5 * this.sigma * t * t;
			else res = this.sigma * (t + (Math.Exp(-this.a * t) - 1.0) / this.a) / this.a;
			return res;
		}

		public override double IntE(double ts, double te, int power = 1)
		{
			// The power scales a, so the threshold is checked on a * power rather than
			// taylorExpand.
			double a_ = this.a * power;
			if (Math.Abs(a_) < taylorThreshold) return te - ts;
			return (Math.Exp(a_ * te) - Math.Exp(a_ * ts)) / a_;
		}

		public override double VolRate(double t)
		{
			return sigma;
		}

		protected override double IntE(double t, int power = 1)
		{
			double a_ = this.a * power;
			if (Math.Abs(a_) < taylorThreshold) return t;
			return (Math.Exp(a_ * t) - 1.0) / a_;
		}

		protected double IntE2(double ts, double te)
		{
			double a2 = 2.0 * this.a;
			// Checked on 2a for the same reason.
			if (Math.Abs(a2) < taylorThreshold) return te - ts;
			return (Math.Exp(a2 * te) - Math.Exp(a2 * ts)) / a2;
		}


		protected double IntEB(double ts, double te, double t)
		{
			// Compute int [E(t,u)^2 B(t,T)] du from ts to te
			double result;
			double dts = te - t;
			// The flag branch below is the a → 0 limit of the exponential form.
			double tsd = ts - t;
			if (taylorExpand) result = -0.5 * (dts * dts - tsd * tsd) * 1.0;
			else
			{
				double tedte = Math.Exp(this.a * dts);
				double tstsd = Math.Exp(this.a * tsd);
				result = (tedte - tstsd) * (1.0 - 0.5 * (tedte + tstsd)) / (this.a * this.a);
			}

			return result;
		}

		/// <summary>
		/// Virtual, so that time-dependent mean reversion can replace these closed forms.
		/// </summary>
		protected virtual double IntB(double T1, double T2, double T3)
		{
			// Compute int B(u,T3) du from T1 to T2
			double result;
			double tx = T3 - T1;
			double ty = T3 - T2;

			if (taylorExpand) result = 0.5 * (T2 - T1) * (tx + ty);
			else result = (T2 - T1 - (Math.Exp(-this.a * ty) - Math.Exp(-this.a * tx)) / this.a) / this.a;

			return result;
		}

		protected virtual double IntB2(double T1, double T2, double T3)
		{
			// Compute int B(u,T3)^2 du from T1 to T2
			double result;
			double tx = T3 - T1;
			double ty = T3 - T2;

			if (taylorExpand) result = (tx * tx * tx - ty * ty * ty) / 3.0;
			else
			{
				double a2 = 2.0 * this.a;
				result = (T2 - T1 - 2.0 * (Math.Exp(-this.a * ty) - Math.Exp(-this.a * tx)) / this.a +
					(Math.Exp(-a2 * ty) - Math.Exp(-a2 * tx)) / a2) / (this.a * this.a);
			}

			return result;
		}

		protected virtual double IntEm1IntE(double T1, double T2)
		{
			// Compute int E(u)^-1 *E(u)du from T1 to T2
			double result;
			// The flag branch is the a → 0 limit, T² / 2.
			double T = T2 - T1;

			if (taylorExpand) result = 0.5 * T * T;
			else result = (T - (1.0 - Math.Exp(-this.a * T)) / this.a) / this.a;

			return result;
		}
	}
}
