using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia.Risk.VaR {
	/// <summary>
	/// Weighted historical VaR and expected shortfall; each scenario also carries a defaulted
	/// entity and count, so those arrays must be at least as long as pv.
	/// </summary>
	public class CVaRStatistics {
		private const double CVaREpsilon = 1.0e-8;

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
		public static double[] CVaRAndES(double[] pv, double confidence, bool up,
											double lambda, string[] defaulted_ent, int[] defaulted_count,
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
			// A lambda of 1 would make the geometric formula 0/0, so equal weights of 1/n are
			// used.
			if (Math.Abs(lambda - 1.0) < CVaREpsilon) {
				norm = 1.0 / nCases;
			} else {
				// Weights form a geometric series summing to one, with the last scenario weighted
				// most; lambda 0.5 and n 3 give norm 0.5/0.875 = 0.571 and weights 0.143, 0.286,
				// 0.571.
				norm = (1.0 - lambda) / (1.0 - Math.Pow(lambda, nCases));
			}

			double[] weights = new double[nCases];
			weights[nCases - 1] = norm;
			for (int i = nCases - 2; i >= 0; i--) {
				weights[i] = weights[i + 1] * lambda;
			}

			// calculates sorted list of return values

			List<CVaRReturn> sortedPV = new List<CVaRReturn>();
			for (int i = 0; i < nCases; i++) {
				sortedPV.Add(new CVaRReturn(pv[i], weights[i], defaulted_ent[i], defaulted_count[i]));
			}
			// Values within epsilon compare as equal; List.Sort is unstable, so tied entries may
			// come out in any order.
			sortedPV.Sort(new CVaRReturnComparer(CVaREpsilon));
			// Reversing puts the largest value first, so the cut below works from the upper tail.
			if (up) {
				List<CVaRReturn> temp = new List<CVaRReturn>();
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
			// Weight accumulates over the entries before i; VaR moves to a new distinct value only
			// while that weight is below 1 - confidence. Ten weights of 0.1 at confidence 0.95
			// stop at i = 1, leaving idx 0.
			for (int i = 1; i < nCases; i++) {
				double pvCurrent = sortedPV[i].Return;
				runningWeight += sortedPV[i - 1].Weight;

				if (!pvCurrent.EqualTo(VaR, CVaREpsilon)) {
					if (runningWeight >= (cutoff + CVaREpsilon)) {
						break;
					}
					VaR = pvCurrent;
					idx = i;
					nResult++;
				} else {
					nResult++;
				}
			}

			// When the walk never moved, VaR is the first sorted value and ES equals it.
			if (idx == 0) {
				ES = VaR;
			} else {
				ES = 0.0;
				double esNorm = 0.0;
				// ES is the weighted mean of the values that come before the first one
				// equal to VaR.
				for (int i = 0; i < nCases; i++) {
					double pvCurrent = sortedPV[i].Return;
					if (pvCurrent.EqualTo(VaR, CVaREpsilon)) {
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

	internal class CVaRReturn {
		public CVaRReturn(double pv, double w, string defaulted_ent, int defaulted_count) {
			this.Return = pv;
			this.Weight = w;
			this.DefaultedEnt = defaulted_ent;
			this.nDefaulted = defaulted_count;
		}
		public double Return { get; set; }
		public double Weight { get; set; }
		public string DefaultedEnt;
		public int nDefaulted;
	}

	class CVaRReturnComparer : IComparer<CVaRReturn> {
		private double epsilon;

		public CVaRReturnComparer(double epsilon_ = 1.0e-13) {
			epsilon = epsilon_;
		}
		public int Compare(CVaRReturn x, CVaRReturn y) {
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
