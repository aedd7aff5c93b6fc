using TalriTia.Valuation;
using System;

namespace TalriTia.ClosedForms
{
	public class HWJamshidianCalculator : JamshidianCalculator
	{
		private double[][][] A;
		private double[][][] B;
		private double[][][] varP;
		/// <summary>
		/// Once set to true, this flag stays true, and SetExpiry then neither reallocates nor
		/// recomputes B.
		/// </summary>
		private bool fixedMeanReversion;

		public override double ForwardPremium(int expiryIdx, int tenorIdx, double strike, bool isPayer)
		{
			double[] accruals = fixSchedules[expiryIdx][tenorIdx].Accrual;
			double[] pSwap = this.pSwap[expiryIdx][tenorIdx];
			double[] A = this.A[expiryIdx][tenorIdx];
			double[] B = this.B[expiryIdx][tenorIdx];
			double[] varp = varP[expiryIdx][tenorIdx];
			HullWhiteJamshidianSwaption s = new HullWhiteJamshidianSwaption(accruals, pSwap, A, B, varp);
			s.SetCouponAdjustments(zeroStrikeCoupons[expiryIdx][tenorIdx], swaptionOne[expiryIdx][tenorIdx]);
			// Dividing by the reference discount factor gives a forward premium.
			return s.Value(strike, isPayer) / this.pSwap[expiryIdx][tenorIdx][0];
		}

		public void FixMeanReversion(HWVolatility vol)
		{
			for (int ie = 0; ie < nExpiries; ++ie)
			{
				// The reference time is tenor 0's start time, used for every tenor of the expiry.
				double tSRef = tSwap[ie][0][0];

				for (int ita = 0; ita < nTenors; ++ita)
				{
					int nFix = this.fixSchedules[ie][ita].Pay.Length;
					B[ie][ita] = new double[nFix];
					for (int i = 0; i < nFix; ++i)
					{
						B[ie][ita][i] = vol.B(tSRef, tSwap[ie][ita][i + 1]);
					}
				}
			}

			fixedMeanReversion = true;
		}

		public override void SetInitialValues(Date valDate, Date[] expiries, Date[][] maturities)
		{
			base.SetInitialValues(valDate, expiries, maturities);
			A = new double[nExpiries][][].SetSize(nTenors);
			B = new double[nExpiries][][].SetSize(nTenors);
			varP = new double[nExpiries][][].SetSize(nTenors);
		}

		public override void SetExpiry(SRVolatility vol, int idxExpiry)
		{
			if (!(vol is HWVolatility))
			{
				throw new Exception("Invalid volatility type in Hull-White swaption");
			}

			HWVolatility hwVol = (HWVolatility)vol;

			double tSRef = tSwap[idxExpiry][0][0];
			double pSRef = pSwap[idxExpiry][0][0];
			// Short-rate variance up to the reference time, shared by all coupons of this expiry.
			double totalVarRate = hwVol.VarRate(0.0, tSRef);
			for (int idxTenor = 0; idxTenor < nTenors; ++idxTenor)
			{
				int nFix = fixSchedules[idxExpiry][idxTenor].Pay.Length;
				A[idxExpiry][idxTenor] = new double[nFix];
				if (!fixedMeanReversion)
				{
					B[idxExpiry][idxTenor] = new double[nFix];
				}

				varP[idxExpiry][idxTenor] = new double[nFix];

				for (int iFix = 0; iFix < nFix; ++iFix)
				{
					double BxT;
					if (fixedMeanReversion)
					{
						BxT = B[idxExpiry][idxTenor][iFix];
					}
					else
					{
						BxT = hwVol.B(tSRef, tSwap[idxExpiry][idxTenor][iFix + 1]);
						B[idxExpiry][idxTenor][iFix] = BxT;
					}

					// The bond log-variance is the rate variance times B squared. Example: v =
					// 0.04 gives A = P(Ti) / P(Tref) * exp(-0.02) ≈ 0.980 * P(Ti) / P(Tref).
					double v = totalVarRate * BxT * BxT;
					A[idxExpiry][idxTenor][iFix] = pSwap[idxExpiry][idxTenor][iFix + 1] / pSRef *
								System.Math.Exp(-0.5 * v);
					varP[idxExpiry][idxTenor][iFix] = v;
				}
			}
		}
	}
}
