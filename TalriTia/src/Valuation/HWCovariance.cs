namespace TalriTia.Valuation
{
	using System;
	using System.Collections.Generic;
	using Maths;

	/// <summary>
	/// Correlated integrals for a domestic and a foreign model over the merged grid of both. At
	/// least one of them must be HWVolatilityCT or HWVolatilityTT.
	/// </summary>
	public class HWCovariance
	{
		private HWVolatility vold;
		private HWVolatility volf;
		private double rhodf;
		private double[] tGrid;
		/// <summary>
		/// Keyed by (domestic power, foreign power). Tuple compares by value, so equal pairs share
		/// one list. These caches are never cleared, so vold and volf must not change after first
		/// use.
		/// </summary>
		Dictionary<Tuple<int, int>, List<double>> Ec;
		Dictionary<Tuple<int, int>, List<double>> EIntc;
		const double taylorThreshold = 1.0e-5;

		public HWCovariance(HWVolatility vold_, HWVolatility volf_, double rhodf_)
		{
			vold = vold_;
			volf = volf_;
			rhodf = rhodf_;
			Ec = new Dictionary<Tuple<int, int>, List<double>>();
			EIntc = new Dictionary<Tuple<int, int>, List<double>>();

			// A model without a time grid contributes only the point 0.
			double[] tGrid1 = new double[1] { 0.0 }.Set(0.0);
			bool volIsTimeDependent1 = (vold is HWVolatilityCT) || (vold is HWVolatilityTT);
			if (volIsTimeDependent1) tGrid1 = vold.TimeGrid();

			double[] tGrid2 = new double[1] { 0.0 }.Set(0.0);
			bool volIsTimeDependent2 = (volf is HWVolatilityCT) || (volf is HWVolatilityTT);
			if ((volf is HWVolatilityCT) || (volf is HWVolatilityTT)) tGrid2 = volf.TimeGrid();

			if (!volIsTimeDependent1 && !volIsTimeDependent2) throw new Exception("At least one time-dependent Hull-White model is needed");

			this.tGrid = TalriTia.Maths.VectorAlgebra.MergeVectors(tGrid1, tGrid2);
			// Points closer than 1.0e-8 are merged into one.
			this.tGrid = this.tGrid.RemoveDuplicates(1.0e-8);
			Array.Sort(this.tGrid);

		}

		public double IntVolPdPf(double T1, double T2, double T3)
		{
			if (T2 < T1) return -IntVolPdPf(T2, T1, T3);

			// Break the interval at T1 and T2.
			// Start by identifying the time interval to which
			// T1 and T2 belong
			int positiona = tGrid.UpperBound(T1);
			int positionb = tGrid.UpperBound(T2);
			double result = 0.0;

			double sd = vold.VolRate(T1);
			double sf = volf.VolRate(T1);
			if (positiona == positionb)
			{
				// Volatilities are read at each segment start. Both are constant on any segment of
				// the merged grid.
				result = rhodf * sd * sf * IntB2(T1, T2, T3);
			} else 
			{
				result = rhodf * sd * sf * IntB2(T1, tGrid[positiona], T3);
				for (int i = positiona; i < positionb - 1; ++i)
				{
					sd = vold.VolRate(tGrid[i]);
					sf = volf.VolRate(tGrid[i]);
					result += rhodf * sd * sf * IntB2(tGrid[i], tGrid[i + 1], T3);
				}
				sd = vold.VolRate(tGrid[positionb - 1]);
				sf = volf.VolRate(tGrid[positionb - 1]);
				result += rhodf * sd * sf * IntB2(tGrid[positionb - 1], T2, T3);
			}

			return result;
		}

		private double IntB2(double T1, double T2, double T3)
		{
			// Compute int B_d(u,T3)^2 B_f(u,T3)^2 du for u from T1 to T2
			// The integral is complicated by the fact that B_d, B_f become complicated
			// when a_d and a_f are time-dependent
			double B3dm1 = IntE(T3, new Tuple<int, int>(-1, 0));
			// Sum of five terms. Mean reversions are read at T1 only, so T1 and T2 must lie in one
			// merged-grid segment, as IntVolPdPf provides.
			double B3fm1 = IntE(T3, new Tuple<int, int>(0, -1));
			double IE2 = IntE(T2, new Tuple<int, int>(1, 1)) - IntE(T1, new Tuple<int, int>(1, 1));

			// 2. int kappa dt
			double I1 = B3dm1 * B3fm1 * IE2 * 1.0;

			// 3. int Em1f Em1d Ed/f IE dt
			double IEm1dE = IntE2IntEm1(T1, T2, false);
			double IEm1fE = IntE2IntEm1(T1, T2, true);
			double I2 = -B3dm1 * IEm1dE - B3fm1 * IEm1fE;

			// 4. int Em1f Em1d 1 dt
			double B1dm1 = IntE(T1, new Tuple<int, int>(-1, 0));
			double B1fm1 = IntE(T1, new Tuple<int, int>(0, -1));
			double I3 = B1dm1 * IEm1dE + B1fm1 * IEm1fE;

			// 5. int Em1f Em1d dt
			double I4 = -B1dm1 * B1fm1 * IE2;

			// 6. int Em1f Em1d Eddf dt
			double I5 = ReducedIntE2IntEm12(T1, T2);

			// Sum all integrals 1-6
			return I1 + I2 + I3 + I4 + I5;
		}

		private double IntE(double t, Tuple<int, int> power)
		{
			int i = tGrid.UpperBound(t);

			// Cached integral from tGrid[0] to the segment start, plus the partial piece. t must
			// not be before tGrid[0].
			return GetIntE(i - 1, power) + 
				this.E(tGrid[i - 1], power) * 
				this.LocalB(tGrid[i - 1], t, i - 1, power);
		}

		private double GetIntE(int i, Tuple<int, int> power)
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

		private double E(double t, Tuple<int, int> power)
		{
			int i = tGrid.UpperBound(t);
			double t_ = tGrid[i - 1];
			double dt = t - t_;

			double ad = vold.MeanReversion(t_);
			double af = volf.MeanReversion(t_);

			// E for a power pair is 1 at tGrid[0] and grows by exp((p_d a_d + p_f a_f) dt) per
			// segment.
			return GetE(i - 1, power) *
				Math.Exp(power.Item1 * ad * dt) * Math.Exp(power.Item2 * af * dt);
		}

		private double GetE(int i, Tuple<int, int> power)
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
			// Fill every lower index first, so the list index equals the grid index.
			if (i > j) GetE(i - 1, power); // recursive call to get all the intermediate values

			if (i == 0)
			{
				Ec[power].Add(1.0);
			}
			else
			{
				double t_ = tGrid[i - 1];
				double dt = tGrid[i] - t_;

				double ad = vold.MeanReversion(t_);
				double af = volf.MeanReversion(t_);

				Ec[power].Add(Ec[power][i - 1] *
					Math.Exp(power.Item1 * ad * dt) * Math.Exp(power.Item2 * af * dt));
			}

			return Ec[power][i];
		}

		private double LocalB(double ts, double te, int positionA, Tuple<int, int> power)
		{
			double ad = vold.MeanReversion(tGrid[positionA]);
			double af = volf.MeanReversion(tGrid[positionA]);

			double a = power.Item1 * ad + power.Item2 * af;
			// Below 1.0e-5 the a → 0 limit te - ts replaces the ratio, which would divide by
			// nearly zero. Example: a = 0.1 and te - ts = 2 give (e^0.2 - 1) / 0.1 ≈ 2.214.
			if (Math.Abs(a) < taylorThreshold) return te - ts;
			else return (Math.Exp(a * (te - ts)) - 1.0) / a;
		}

		private double IntE2IntEm1(double T1, double T2, bool dom)
		{
			// Compute I_d(T1, T2) = E^-1_d(T1) int_T1^T2 [E_d(u)^2 * E_f(u)^-1] du
			// E_d and E_d are products of exponentials like exp (a B), and just differ because a can be piecewise

			// Set integer that presents some symmetry between the domestic and foreign cases
			int x = dom ? -1 : 0; // For the RHS, x = -1
			// dom picks powers (-1, 0), otherwise (0, -1). The closing factor uses the swapped,
			// negated pair.
			int y = dom ? 0 : -1; // for the LHS, y = -1
			Tuple<int, int> powers = new Tuple<int, int>(x, y);

			// 1. E^-1_d(T1) = E(T1, power 1) * E(T1, power 2))
			// 2. int_T1^T2 [E_d(u)^2 * E_f(u)^-1] du = int (E_d(u) * E_d(u) / E_f(u)) du
			double IE2 = IntE(T1, powers) * (IntE(T2, new Tuple<int, int>(1, 1)) - IntE(T1, new Tuple<int, int>(1, 1)));

			// 3. B Integral: term 1 if necessary
			double dt = T2 - T1; // time bucket

			double ac = vold.MeanReversion(T1);
			double af = volf.MeanReversion(T1);

			// re-order a's according to (d)omestic and jump between CSAs in a future-proof way
			double a = dom ? af : ac;
			double a_ = dom ? ac : af;

			double aa = a * dt, aa_ = a_ * dt;
			double sa = a + a_, saa = aa + aa_;

			// precision fix in case aa is low, se we avoid (1.0 - a * dt) ~= 0.0
			bool aa0 = Math.Abs(aa) < taylorThreshold;
			bool aa_0 = Math.Abs(aa_) < taylorThreshold;
			bool sa0 = Math.Abs(saa) < taylorThreshold;

			double I2;
			// Each branch takes the a → 0 limit for whichever rate falls below the threshold.
			if (aa0)
			{
				if (aa_0 || sa0) I2 = 0.5 * dt * dt;
				else I2 = ((Math.Exp(saa) - 1) / sa - dt) / a_;
			}
			else
			{
				double exp = Math.Exp(aa);
				if (aa_0) I2 = (dt * exp - (exp - 1.0) / a) / a;
				else if (sa0) I2 = (dt - (exp - 1) / a) / a_;
				else I2 = ((Math.Exp(saa) - 1) / sa - (exp - 1) / a) / a_;
			}

			return IE2 + E(T1, new Tuple<int, int>(-y, -x)) * I2;
		}

		// Auxiliary function
		private double ReducedIntE2IntEm12(double T1, double T2)
		{
			// Compute I_df(T1, T2) = int_T1^T2 E^-1_d(u) * E^-1_f(u) du
			double ad = vold.MeanReversion(T1);
			// Mean reversions are read at T1 only, so the same one-segment rule applies.
			double af = volf.MeanReversion(T1);
			double dt = T2 - T1;

			double I;
			// When one rate is near zero, the integral reduces to AuxInt in the other rate. Both
			// near zero gives tau³ / 3.
			if (Math.Abs(ad) < taylorThreshold) I = AuxInt(af, dt);
			else if (Math.Abs(af) < taylorThreshold) I = AuxInt(ad, dt);
			else
			{
				double expd = Math.Exp(ad * dt);
				double expf = Math.Exp(af * dt);
				double exps = expd * expf;

				I = (dt - (expd - 1) / ad - (expf - 1) / af + (exps - 1) / (ad + af)) / (ad * af);
			}

			return I;
		}

		// Function to compute the distinct integrals of the Taylor expansion
		private double AuxInt(double a_, double tau)
		{
			double I = 0.0;

			if (Math.Abs(a_) < taylorThreshold)
			{
				I = (Math.Pow(tau, 3.0) / 3.0);
			}
			else
			{
				double exp = Math.Exp(a_ * tau);
				I = (tau * (exp / a_ - 0.5 * tau) - (exp - 1) / (a_ * a_)) / a_;
			}

			return I;
		}
	}
}
