/*
 * Extends the piecewise-constant volatility with a mean reversion that is also piecewise constant
 * on the same grid, so E(t) is a product of exponentials over grid intervals. Node values (E to a
 * power, integrals of E to a power, integral of s²E²) are cached in lists indexed like the grid
 * and filled lazily in index order. A value at any t is the cached node value plus the partial
 * piece of the interval holding t. SetMeanReversion(double[]) and SetVolatility both call
 * ResetCache, which creates the caches, so both must run before any query.
 */
namespace TalriTia.Valuation
{
	using Maths;
	using System;
	using static ArrayExtension;
	using System.Collections.Generic;

	public class HWVolatilityTT : HWVolatilityCT
	{
		private double[] aGrid;
		/// <summary>
		/// Keyed by power; each list holds E^power at the grid nodes, entry 0 being 1 at tGrid[0].
		/// </summary>
		Dictionary<int, List<double>> Ec;
		/// <summary>
		/// Keyed by power; each list holds the integral of E^power from tGrid[0] to each grid node.
		/// </summary>
		Dictionary<int, List<double>> EIntc;
		private List<double> s2e2;

		public HWVolatilityTT(double[] tGrid_) : base(tGrid_)
		{
		}

		/// <summary>
		/// Copies sizeGrid values, so aGrid_ needs at least that many entries; the caches are
		/// cleared because every cached E depends on these rates.
		/// </summary>
		public void SetMeanReversion(double[] aGrid_)
		{
			aGrid = new double[sizeGrid];
			aGrid_.CopyTo(aGrid, 0);
			ResetCache();
		}

		protected override void ResetCache()
		{
			base.ResetCache();
			Ec = new Dictionary<int, List<double>>();
			EIntc = new Dictionary<int, List<double>>();
			s2e2 = new List<double>();
		}

		public override double MeanReversion(double t)
		{
			return interpolation.Interpolate(t, tGrid, aGrid);
		}

		public override double E(double t)
		{
			int i = tGrid.UpperBound(t);
			return GetE(i - 1) * Math.Exp(aGrid[i - 1] * (t - tGrid[i - 1]));
		}

		public override double B(double t, double T)
		{
			return this.E(t) * (IntE(T, -1) - IntE(t, -1));
		}

		/// <summary>
		/// S2E2 integrates s²E² from the grid start, so the difference gives the piece over [ts,
		/// te], which is then discounted by E(te)².
		/// </summary>
		public override double VarRate(double ts, double te)
		{
			// To get the total variance, just take te = T (from zero)
			double SE2 = S2E2(te) - S2E2(ts);
			double divider = E(te);
			return SE2 / (divider * divider);
		}

		/// <summary>
		/// E(t,2) equals E(t)², so the first term is IntE(t,-1) times the integral of s²E² up to t;
		/// the loop then subtracts s² times IntE2IntEm1 over each whole interval and the last
		/// partial one.
		/// </summary>
		public override double Convexity(double t)
		{
			// Intermediate calculations with te = t
			double fullIntE2IntEm1 = IntE(t, -1) * VarRate(0.0, t) * E(t, 2);

			double partialIntE2IntEm1 = 0.0;
			int lowerVariaIndex = tGrid.UpperBound(t);
			double s = 0.0;
			for (int i = 0; i < lowerVariaIndex - 1; ++i)
			{
				s = sGrid[i];
				partialIntE2IntEm1 += s * s * IntE2IntEm1(tGrid[i], tGrid[i + 1]);
			}
			s = sGrid[lowerVariaIndex - 1];
			partialIntE2IntEm1 += s * s * IntE2IntEm1(tGrid[lowerVariaIndex - 1], t);

			// Final Assembling
			fullIntE2IntEm1 -= partialIntE2IntEm1;

			return fullIntE2IntEm1 / E(t);
		}

		public override double IntE(double ts, double te, int power = 1)
		{
			return IntE(te, power) - IntE(ts, power);
		}

		/// <summary>
		/// Same as E(t) but with every rate multiplied by power, so power 2 yields exactly E(t)².
		/// </summary>
		private double E(double t, int power)
		{
			int positionA = tGrid.UpperBound(t);
			return GetE(positionA - 1, power) * Math.Exp(power * aGrid[positionA - 1] * (t - tGrid[positionA - 1]));
		}

		private double GetE(int i, int power = 1)
		{
			List<double> Evalues;
			// If power was not used before, add a new container
			if (!Ec.TryGetValue(power, out Evalues))
			{
				Evalues = new List<double>();
				Ec.Add(power, Evalues);
			}
			int j = Ec[power].Count;
			if (i < j) return Ec[power][i];
			// Filling lower indices first keeps list position equal to grid index. With grid
			// [0,1,2] and aGrid [0.1,0.2,…], GetE(1) = e^0.1, and E(1.5) = e^0.1·e^(0.2·0.5) =
			// e^0.2.
			if (i > j) GetE(i - 1, power); // recursive call to get all the intermediate values
			if (i == 0)
			{
				Ec[power].Add(1.0);
			}
			else
			{
				Ec[power].Add(Ec[power][i - 1] * Math.Exp(power * aGrid[i - 1] * (tGrid[i] - tGrid[i - 1])));
			}
			return Ec[power][i];
		}

		/// <summary>
		/// Integral of E^power from tGrid[0] to t: the cached node value plus E at the interval
		/// start times the local integral.
		/// </summary>
		protected override double IntE(double t, int power = 1)
		{
			int i = tGrid.UpperBound(t);

			return GetIntE(i - 1, power) + 
				this.E(tGrid[i - 1], power) * this.LocalB(tGrid[i - 1], t, i - 1, power);
		}

		protected override double GetIntE(int i, int power)
		{
			List<double> EIntvalues;
			// If power was not used before, add a new container
			if (!EIntc.TryGetValue(power, out EIntvalues))
			{
				EIntvalues = new List<double>();
				EIntc.Add(power, EIntvalues);
			}
			int j = EIntc[power].Count;
			if (i < j) return EIntc[power][i];
			if (i > j) GetIntE(i - 1, power); // recursive call to get all the intermediate values

			if (i == 0)
			{
				EIntc[power].Add(0.0);
			}
			else
			{
				EIntc[power].Add(
					EIntc[power][i - 1] +
					this.E(tGrid[i - 1], power) * this.LocalB(tGrid[i - 1], tGrid[i], i - 1, power));
			}

			return EIntc[power][i];
		}

		/// <summary>
		/// Integral of exp(power·a·(u−ts)) over [ts, te]; with a = 0.1, power −1 and te − ts = 2 it
		/// gives (e^−0.2 − 1)/−0.1 ≈ 1.813. Small rates fall back to te − ts.
		/// </summary>
		private double LocalB(double ts, double te, int idxa, int power)
		{
			double a_ = aGrid[idxa] * power;
			if (Math.Abs(a_) < taylorThreshold) return te - ts;
			return (Math.Exp(a_ * (te - ts)) - 1.0) / a_;
		}

		private double S2E2(double t)
		{
			int i = tGrid.UpperBound(t);
			double s_ = sGrid[i - 1];

			// Volatility is constant on the interval, so the partial piece is s² times the
			// increment of the integral of E².
			return GetS2E2(i - 1) + s_ * s_ * (IntE(t, 2) - GetIntE(i - 1, 2));
		}

		private double GetS2E2(int i)
		{
			int j = s2e2.Count;
			if (i < j) return s2e2[i];
			if (i > j) GetS2E2(i - 1); // recursive call to get all the intermediate values
			if (i == 0)
			{
				s2e2.Add(0.0);
			}
			else
			{
				double s_ = sGrid[i - 1];
				s2e2.Add(s2e2[i - 1] + s_ * s_ * (GetIntE(i, 2) - GetIntE(i - 1, 2)));
			}

			return s2e2[i];
		}
		
		/// <summary>
		/// Only the rate of the interval holding T1 is used, so T1 and T2 must lie in one grid
		/// interval, as the Convexity loop ensures.
		/// </summary>
		private double IntE2IntEm1(double T1, double T2)
		{
			int positionA = tGrid.UpperBound(T1) - 1;

			double res_ = IntE(T1, -1) * (IntE(T2, 2) - IntE(T1, 2));
			double dt = T2 - T1;

			double a__ = aGrid[positionA];
			double aa = a__ * dt;
			bool tilda0 = Math.Abs(aa) < taylorThreshold;
			double I2a = tilda0 ? dt : (1.0 - Math.Exp(aa)) / a__;

			return res_ + 0.5 * E(T1) * I2a * I2a;
		}

		protected override double IntEm1IntE(double T1, double T2)
		{
			int positionA = tGrid.UpperBound(T1) - 1;
			double a_ = this.aGrid[positionA];
			double dt = T2 - T1;
			if (Math.Abs(a_) < taylorThreshold) return 0.5 * dt * dt;
			return (dt - (1 - Math.Exp(-a_ * dt)) / a_) / a_;
		}

		protected override double IntB(double T1, double T2, double T3)
		{
			// Compute int B(u,T3) du from T1 to T2
			int positionA = tGrid.UpperBound(T1) - 1;

			double result = B(T1, T2) * B(T2, T3);
			double dt = T2 - T1;
			double a_ = aGrid[positionA];
			if (Math.Abs(a_) < taylorThreshold)
			{
				result += 0.5 * dt * dt;
			}
			else
			{
				result += (dt - (1 - Math.Exp(-a_ * dt)) / a_) / a_;
			}

			return result;
		}

		/// <summary>
		/// B(u,T3) = E(u)·(IntE(T3,-1) − IntE(u,-1)); squaring it gives these three terms.
		/// </summary>
		protected override double IntB2(double T1, double T2, double T3)
		{
			// Compute int B(u,T3) ^ 2 du from T1 to T2
			double IntEm1T3 = IntE(T3, -1);

			return
				IntEm1T3 * IntEm1T3 * (IntE(T2, 2) - IntE(T1, 2))
				- 2 * IntEm1T3 * IntE2IntEm1(T1, T2)
				+ IntE2IntEm12(T1, T2);
		}

		private double IntE2IntEm12(double T1, double T2)
		{
			int positionA = tGrid.UpperBound(T1) - 1;

			double a_ = aGrid[positionA];
			double _2a = 2.0 * a_;
			double dt = T2 - T1;

			double IntEm1T1 = IntE(T1, -1);

			double term1 = E(T1, 2) * IntEm1T1 * IntEm1T1 *
					(Math.Abs(_2a) < taylorThreshold ? dt : (Math.Exp(_2a * dt) - 1.0) / _2a);
			bool tilda0 = Math.Abs(a_) < taylorThreshold;
			double IntE2TildaDt = tilda0 ? dt : (1.0 - Math.Exp(a_ * dt)) / a_;
			double term2 = E(T1, 1) * IntEm1T1 * IntE2TildaDt * IntE2TildaDt;
			// As a approaches zero, the bracket tends to a²dt³/3, hence the dt³/3 branch.
			double term3 = tilda0 ? dt * dt * dt / 3.0 : 
				(dt - 2.0 * (Math.Exp(a_ * dt) - 1.0) / a_
				+ (Math.Exp(_2a * dt) - 1.0) / _2a) / (a_ * a_);

			return term1 + term2 + term3;
		}
	}
}
