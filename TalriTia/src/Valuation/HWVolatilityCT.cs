namespace TalriTia.Valuation
{
	using Maths;
	using System;
	using System.Collections.Generic;
	using Maths.Interpolations;

	/// <summary>
	/// Piecewise-constant volatility on tGrid with the constant mean reversion of the base class.
	/// Segment i runs from tGrid[i] to tGrid[i + 1] and uses sGrid[i].
	/// </summary>
	public class HWVolatilityCT : HWVolatilityCC
	{
		// Comments about nomenclature:
		// * stands for "tilda"
		// -bis means second-order (army jargon)
		// -ell or -el or -e-l means second-order adjusted
		// -m1 or -minus indicate that the power of E is negative
		// -p1 or -plus indicate that the power of E is positive. Useless as it is the default.
		// Integral symbol omitted on purpose

		protected int sizeGrid;
		protected double[] tGrid; // assuming that sGrid adjusts to tGrid, there is no need to have two fsizeGrids
		protected double[] sGrid;
		protected PiecewiseConstantLeftInterpolation interpolation;
		private List<double> sigmaTildaInt = null;
		private List<double> intEm1SigmaTildaInt = null;

		public HWVolatilityCT(double[] tGrid_)
		{
			// The grid is copied, so later changes to the caller's array have no effect here.
			sizeGrid = tGrid_.GetLength(0);
			tGrid = new double[sizeGrid];
			tGrid_.CopyTo(tGrid, 0);
			interpolation = new PiecewiseConstantLeftInterpolation(0.0);
		}

		public override void SetVolatility(double sigma_)
		{
			// Every segment gets the same sigma. The cached integrals depend on sGrid, so they are
			// cleared.
			sGrid = new double[sizeGrid];
			for (int i = 0; i < sizeGrid; ++i) sGrid[i] = sigma_;
			ResetCache();
		}

		public void SetVolatility(double[] sGrid_)
		{
			// CopyTo throws if sGrid_ holds more than sizeGrid values. With fewer, the last
			// segments keep volatility zero.
			sGrid = new double[sizeGrid];
			sGrid_.CopyTo(sGrid, 0);
			ResetCache();
		}

		protected virtual void ResetCache()
		{
			// The caches are rebuilt lazily in grid order, and entry i holds the value at
			// tGrid[i].
			sigmaTildaInt = new List<double>();
			intEm1SigmaTildaInt = new List<double>();
		}

		public override double[] TimeGrid()
		{
			return tGrid.Copy();
		}

		public override double VarRate(double ts, double te)
		{
			double result = 0.0;

			// Reversed bounds return the negated variance.
			if (te < ts)
			{
				result = - this.VarRate(te, ts);
			}
			else
			{
				int positiona = tGrid.UpperBound(ts);
				int positionb = tGrid.UpperBound(te);

				double s = this.VolRate(ts);
				if (positiona == positionb)
				{
					result = s * s * (this.IntE2(ts, te));
				} else
				{
					// Split [ts, te] at grid points into a partial first piece at VolRate(ts),
					// whole middle segments and a partial last piece. With grid {0, 1, 2}, ts =
					// 0.5 and te = 1.5, this is s0² over [0.5, 1] plus s1² over [1, 1.5].
					result = s * s * (this.IntE2(ts, tGrid[positiona]));
					for (int i = positiona; i < positionb - 1; ++i)
					{
						s = sGrid[i];
						result += s * s * (this.IntE2(tGrid[i], tGrid[i + 1]));
					}
					s = sGrid[positionb - 1];
					result += s * s * (this.IntE2(tGrid[positionb - 1], te));
				}

				// Dividing by E(te)² rescales the E²-weighted sum to the variance at te.
				double At = this.E(te);
				result = result / (At * At);
			}

			return result;
		}

		public override double Convexity(double t)
		{
			double result = 0.0;
			int positiona = tGrid.UpperBound(t);

			double s = sGrid[0];
			// Times before tGrid[0] give zero convexity.
			if (positiona == 0) result = 0.0;
			else if (positiona == 1) result = s * s * this.IntEB(0.0, t, t);
			else {
				for (int i = 0; i < positiona - 1; ++i)
				{
					s = sGrid[i];
					result += s * s * this.IntEB(tGrid[i], tGrid[i + 1], t);
				}
				s = sGrid[positiona - 1];
				result += s * s * this.IntEB(tGrid[positiona - 1], t, t);
			}

			return result;
		}

        public override double IntVolBond(double T1, double T2, double T3)
		{
			// Compute int s(u) B(u, T3) du for u from T1 to T2
			// The integral is complicated by the fact that s(u)
			// is piecewise constant and B becomes complicated
			// when a is time-dependent

			if (T2 < T1) return -this.IntVolBond(T2, T1, T3);

			// Break the interval at T1 and T2.
			// Start by identifying the time interval to which
			// T1 and T2 belong
			int positiona = tGrid.UpperBound(T1);
			int positionb = tGrid.UpperBound(T2);
			double result = 0.0;

			double s = this.VolRate(T1);
			if (positiona == positionb)
			{
				result = s * IntB(T1, T2, T3);
			} else 
			{
				// Same split as VarRate, without the E scaling.
				result = s * IntB(T1, tGrid[positiona], T3);
				for (int i = positiona; i < positionb - 1; ++i)
				{
					s = sGrid[i];
					result += s * this.IntB(tGrid[i], tGrid[i + 1], T3);
				}
				s = sGrid[positionb - 1];
				result += s * this.IntB(tGrid[positionb - 1], T2, T3);
			}

			return result;
		}

        public override double IntVolBond2(double T1, double T2, double T3)
		{
			// Compute int s(u)^2 B(u, T3)^2 du for u from T1 to T2
			// The integral is complicated by the fact that s(u)
			// is piecewise constant and B becomes complicated
			// when a is time-dependent

			if (T2 < T1) return -this.IntVolBond2(T2, T1, T3);

			// Break the interval at T1 and T2.
			// Start by identifying the time interval to which
			// T1 and T2 belong
			int positiona = tGrid.UpperBound(T1);
			int positionb = tGrid.UpperBound(T2);
			double result = 0.0;

			double s = this.VolRate(T1);
			if (positiona == positionb)
			{
				result = s * s * IntB2(T1, T2, T3);
			} else 
			{
				result = s * s * IntB2(T1, tGrid[positiona], T3);
				for (int i = positiona; i < positionb - 1; ++i)
				{
					s = sGrid[i];
					result += s * s * IntB2(tGrid[i], tGrid[i + 1], T3);
				}
				s = sGrid[positionb - 1];
				result += s * s * IntB2(tGrid[positionb - 1], T2, T3);
			}

			return result;
		}

        public override double SigmaTildaInt(double t)
		{
			int i = tGrid.UpperBound(t);

			// This is the cached value at the segment start plus the partial segment. t must not
			// lie before tGrid[0], since tGrid[i - 1] is read.
			return GetSigmaTildaInt(i - 1) + sGrid[i - 1] * (this.IntE(t, 1) - this.GetIntE(i - 1, 1));
		}

        public override double IntEm1SigmaTildaInt(double t)
		{
			// This function is only recursive through the function it uses
			int i = tGrid.UpperBound(t);

			return GetIntEm1SigmaTildaInt(i - 1) + GetSigmaTildaInt(i - 1) * 
				(this.IntE(t, -1) - this.GetIntE(i - 1, -1)) +
				sGrid[i - 1] * this.IntEm1IntE(tGrid[i - 1], t);
		}
		
		public override double VolRate(double t)
		{
			return interpolation.Interpolate(t, tGrid, sGrid);
		}

		private double GetSigmaTildaInt(int i)
		{
			int j = sigmaTildaInt.Count;
			if (i < j) return sigmaTildaInt[i];
			// Fill every lower index first, so the list index always equals the grid index.
			if (i > j) GetSigmaTildaInt(i - 1); // recursive call to get all the intermediate values
			if (i == 0)
			{
				// The integral is measured from tGrid[0], so it starts at zero.
				sigmaTildaInt.Add(0.0);
			}
			else
			{
				sigmaTildaInt.Add(
					sigmaTildaInt[i - 1] +
					sGrid[i - 1] * (this.GetIntE(i, 1) - this.GetIntE(i - 1, 1)));
			}

			return sigmaTildaInt[i];
		}

		private double GetIntEm1SigmaTildaInt(int i)
		{
		    int j = intEm1SigmaTildaInt.Count;
		    if (i < j) return intEm1SigmaTildaInt[i];
		    if (i > j) GetIntEm1SigmaTildaInt(i - 1); // recursive call to get all the intermediate values
		    if (i == 0)
		    {
		        intEm1SigmaTildaInt.Add(0.0);
		    }
		    else
		    {
		        intEm1SigmaTildaInt.Add(
		            intEm1SigmaTildaInt[i - 1] + 
		            this.GetSigmaTildaInt(i - 1) * (this.GetIntE(i, -1) - this.GetIntE(i - 1, -1)) +
		            sGrid[i - 1] * IntEm1IntE(tGrid[i - 1], tGrid[i]));
		    }

		    return intEm1SigmaTildaInt[i];
		}

		protected virtual double GetIntE(int i, int power)
		{
			return (this.IntE(tGrid[i], power));
		}
	}
}
