namespace TalriTia.Market
{
	// Separable zero surface: one smile slice per expiry, joined in time //////
	public abstract class SeparableZeroSurface : ZeroSurface
	{

		//**********
		// PROPERTIES
		//**********

		// Time structure
		protected ZeroSurfaceTimeDirection  timeDirection;
		protected TimeInterpolationType     timeInterpolation;
		protected double[]                  expiries;
		protected int                       nExpiries;
		/// <summary>
		/// Tolerance for treating a time as one of the expiries (or as zero).
		/// </summary>
		protected double                    epsilon = 1.0e-8;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SeparableZeroSurface(string timeDirectionType, bool calculableAtZero_ = true,
			int localVolMethod_ = 0, bool modelVolatilityFlag = true)
			: base(calculableAtZero_, localVolMethod_)
		{
			SetTimeDirection(timeDirectionType);
			modelVol = modelVolatilityFlag;
		}


		//**********
		// OPERATOR METHODS
		//**********

		// Time direction
		////////////////////
		private void SetTimeDirection(string type)
		{
			// Case-insensitive: "Functional" and "FUNCTIONAL" are the same.
			string direction = type.ToUpper();
			if (direction == "FUNCTIONAL") { timeDirection = ZeroSurfaceTimeDirection.Functional; }
			else if (direction == "INTERPOLATED") { timeDirection = ZeroSurfaceTimeDirection.Interpolated; }
			else
			{
				throw new System.Exception("Invalid time direction type in volatility surface: " + type);
			}
		}


		// Time interpolation between expiry slices
		////////////////////
		public void SetTimeInterpolation(string type)
		{
			string interpolation = type.ToUpper();
			if (interpolation == "V2T") { timeInterpolation = TimeInterpolationType.V2T; }
			else if (interpolation == "LINEAR") { timeInterpolation = TimeInterpolationType.Linear; }
			else if (interpolation == "CONSTANT") { timeInterpolation = TimeInterpolationType.Constant; }
			else
			{
				throw new System.Exception("Invalid time interpolation type in volatility surface: " + type);
			}
		}


		// Expiry axis
		////////////////////
		protected void SetExpiryAxis(double[] times)
		{
			expiries = times.Copy();
			nExpiries = expiries.Length;
		}


		// Implied volatility
		////////////////////
		public override double Volatility(double t, double x)
		{
			// Functional: the slice parameters are functions of time, evaluated at t by Cache.
			if (timeDirection == ZeroSurfaceTimeDirection.Functional)
			{
				Cache(t);
				return VolatilityWithCache(t, x);
			}

			// Interpolated: the slices at the expiries are joined in time at the same moneyness,
			// and held flat before the first and after the last expiry.
			if (t <= expiries[0] + epsilon)
			{
				return CalculateAtExpiry(0, x);
			}
			if (t >= expiries[nExpiries - 1] - epsilon)
			{
				return CalculateAtExpiry(nExpiries - 1, x);
			}

			int lw = expiries.UpperBound(t, epsilon) - 1;
			if (t.EqualTo(expiries[lw], epsilon))
			{
				return CalculateAtExpiry(lw, x);
			}

			double t1 = expiries[lw];
			double t2 = expiries[lw + 1];
			double vol1 = CalculateAtExpiry(lw, x);
			double vol2 = CalculateAtExpiry(lw + 1, x);
			double w = (t - t1) / (t2 - t1);

			if (timeInterpolation == TimeInterpolationType.V2T)
			{
				// Linear in total variance. Example: 0.20 at 1y and 0.22 at 2y give at 1.5y the
				// variance (0.04 + 0.0968) / 2 = 0.0684, so a vol of sqrt(0.0684 / 1.5) = 0.2135.
				double variance = (1.0 - w) * vol1 * vol1 * t1 + w * vol2 * vol2 * t2;
				return System.Math.Sqrt(variance / t);
			}
			else if (timeInterpolation == TimeInterpolationType.Linear)
			{
				return vol1 + w * (vol2 - vol1);
			}
			else if (timeInterpolation == TimeInterpolationType.Constant)
			{
				// The earlier slice holds until the next expiry.
				return vol1;
			}
			else
			{
				throw new System.Exception("Invalid time interpolation type in volatility surface");
			}
		}


		// Volatility on an expiry slice
		////////////////////
		protected virtual double CalculateAtExpiry(int expIdx, double x)
		{
			// By default the slice is the surface's own time function read at the expiry.
			double t = expiries[expIdx];
			Cache(t);
			return VolatilityWithCache(t, x);
		}
	}
}
