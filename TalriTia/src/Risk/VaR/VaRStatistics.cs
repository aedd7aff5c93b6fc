using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia.Risk.VaR {
	/// <summary>
	/// Weighted historical VaR and expected shortfall; pv is ordered oldest to newest, must hold at
	/// least three results, and lambda must lie in [0, 1].
	/// </summary>
	public class VaRStatistics {
		private const double VaREpsilon = 1.0e-8;

		/// <summary>
		/// Calculates statistics from a vector of profits / losses. Returns a
		/// vector of returns sorted from best to worst result. Calculates
		/// VaR, expected shortfall and index corresponding to VaR PL. If up is
		/// true the distribution is mirrored so that VaR is at the uppder tail.
		/// </summary>
		/// <param name="pv"></param>
		/// <param name="confidence"></param>
		/// <param name="up"></param>
		/// <param name="lambda"></param>
		/// <param name="idx"></param>
		/// <param name="VaR"></param>
		/// <param name="ES"></param>
		/// <returns></returns>
		public static double[] VaRAndES(double[] pv, double confidence, bool up, double lambda,
							out int idx, out double VaR, out double ES) {
			int nCases;

			// calculates vector of weights w_i with parametric time decay lambda

			nCases = pv.Length;
			if (nCases < 3) {
				throw new Exception("Need of at least 3 points to calculate statistics");
			}
			if ((lambda < 0.0) || (lambda > 1.0)) {
				throw new Exception("Invalid time decay parameter");
			}

			double norm;
			// A lambda of 1 would give 0/0 in the geometric normalisation, so equal weights are
			// used.
			if (Math.Abs(lambda - 1.0) < VaREpsilon) {
				norm = 1.0 / nCases;
			} else {
				// The weights sum to one, and the newest result gets norm; for example lambda 0.9
				// and n 2 give norm 0.1/0.19 = 0.526 and an older weight of 0.474.
				norm = (1.0 - lambda) / (1.0 - Math.Pow(lambda, nCases));
			}

			double[] weights = new double[nCases];
			weights[nCases - 1] = norm;
			for (int i = nCases - 2; i >= 0; i--) {
				weights[i] = weights[i + 1] * lambda;
			}

			// calculates sorted list of return values

			List<WeightedReturn> sortedPV = new List<WeightedReturn>();
			for (int i = 0; i < nCases; i++) {
				sortedPV.Add(new WeightedReturn(pv[i], weights[i]));
			}
			// The sort is ascending, treats values within VaREpsilon as ties, and is not stable.
			sortedPV.Sort(new WeightedReturnComparer(VaREpsilon));
			// With up set, the order runs from largest to smallest, so VaR is taken from the upper
			// tail.
			if (up) {
				List<WeightedReturn> temp = new List<WeightedReturn>();
				for (int i = 0; i < nCases; i++) {
					temp.Add(sortedPV[nCases - 1 - i]);
				}
				sortedPV = temp;
			}

			// calculates VaR, ES and idx

			double cutoff = 1 - confidence;
			int nResult = 1;
			double runningWeight = 0.0;

			idx = 0;
			VaR = sortedPV[0].Return;
			// The walk stops at the first new distinct value reached once the accumulated weight
			// is at least 1 - confidence; repeated values never stop it.
			for (int i = 1; i < nCases; i++) {
				double pvCurrent = sortedPV[i].Return;
				runningWeight += sortedPV[i - 1].Weight;

				if (!pvCurrent.EqualTo(VaR, VaREpsilon)) {
					if (runningWeight >= (cutoff + VaREpsilon)) {
						break;
					}
					VaR = pvCurrent;
					idx = i;
					nResult++;
				} else {
					nResult++;
				}
			}

			// With idx 0, no value precedes VaR, so ES equals VaR.
			if (idx == 0) {
				ES = VaR;
			} else {
				ES = 0.0;
				double esNorm = 0.0;
				// ES is the weighted mean of the values before the first one equal to VaR.
				for (int i = 0; i < nCases; i++) {
					double pvCurrent = sortedPV[i].Return;
					if (pvCurrent.EqualTo(VaR, VaREpsilon)) {
						break;
					}
					ES += pvCurrent * sortedPV[i].Weight;
					esNorm += sortedPV[i].Weight;
				}
				ES /= esNorm;
			}

			return sortedPV.Select(item => item.Return).ToArray();
		}
	}

	class WeightedReturn {
		public WeightedReturn(double pv, double w) {
			this.Return = pv;
			this.Weight = w;
		}
		public double Return { get; set; }
		public double Weight { get; set; }
	}

	class WeightedReturnComparer : IComparer<WeightedReturn> {
		private double epsilon;

		public WeightedReturnComparer(double epsilon_ = 1.0e-13) {
			epsilon = epsilon_;
		}
		public int Compare(WeightedReturn x, WeightedReturn y) {
			if (x.Return < y.Return - epsilon) {
				return -1;
			} else if (x.Return > y.Return + epsilon) {
				return 1;
			} else {
				return 0;
			}
		}

	}
}
