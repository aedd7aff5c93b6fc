/*
 * Prices swaptions under a CIR short-rate model by Jamshidian decomposition, reading schedules,
 * times and discount factors held by the JamshidianCalculator base. SetInitialValues must run
 * first to size the A and B grids. SetExpiry then fills A and B for one expiry from a
 * CIRVolatility. ForwardPremium builds a CIRJamshidianSwaption from those grids. The model
 * parameters a, theta, sigma and x0 are single fields that each SetExpiry overwrites, so a premium
 * uses whatever the latest SetExpiry stored.
 */
using TalriTia.Valuation;

namespace TalriTia.ClosedForms
{
	public class CIRJamshidianCalculator : JamshidianCalculator
	{
		/// <summary>
		/// Bond coefficients indexed [expiry][tenor][fixed coupon], filled by SetExpiry.
		/// </summary>
		private double[][][] A;
		private double[][][] B;
		private double a;
		private double theta;
		private double sigma;
		private double x0;

		/// <summary>
		/// Passed unchanged to every CIRJamshidianSwaption built here.
		/// </summary>
		private bool chiSquareApprox;

		public CIRJamshidianCalculator(bool chiSquareApprox_)
		{
			chiSquareApprox = chiSquareApprox_;
		}

		public override double ForwardPremium(int expiryIdx, int tenorIdx, double strike, bool isPayer)
		{
			double[] accruals = fixSchedules[expiryIdx][tenorIdx].Accrual;
			double[] tSwap = this.tSwap[expiryIdx][tenorIdx];
			double[] pSwap = this.pSwap[expiryIdx][tenorIdx];
			double[] A = this.A[expiryIdx][tenorIdx];
			double[] B = this.B[expiryIdx][tenorIdx];
			CIRJamshidianSwaption s = new CIRJamshidianSwaption(accruals, tSwap, pSwap, A, B, a, theta, sigma, x0, chiSquareApprox);
			s.SetCouponAdjustments(zeroStrikeCoupons[expiryIdx][tenorIdx], swaptionOne[expiryIdx][tenorIdx]);
			// Dividing by the discount factor at the reference point, index 0, turns the spot
			// value into a forward premium.
			return s.Value(strike, isPayer) / this.pSwap[expiryIdx][tenorIdx][0];
		}

		public override void SetInitialValues(Date valDate, Date[] expiries, Date[][] maturities)
		{
			base.SetInitialValues(valDate, expiries, maturities);
			A = new double[nExpiries][][].SetSize(nTenors);
			B = new double[nExpiries][][].SetSize(nTenors);
		}

		public override void SetExpiry(SRVolatility vol, int idxExpiry)
		{
			if (!(vol is CIRVolatility))
			{
				throw new System.Exception("Invalid volatility type in CIR swaption");
			}

			CIRVolatility cirVol = (CIRVolatility)vol;

			a = cirVol.A();
			theta = cirVol.Theta();
			sigma = cirVol.Sigma();
			x0 = cirVol.X0();

			// Tenor 0's start time and discount factor serve as the reference for every tenor of
			// this expiry.
			double tSRef = tSwap[idxExpiry][0][0];
			double pSRef = pSwap[idxExpiry][0][0];

			for (int idxTenor = 0; idxTenor < nTenors; ++idxTenor)
			{
				int nFix = fixSchedules[idxExpiry][idxTenor].Pay.Length;
				A[idxExpiry][idxTenor] = new double[nFix];
				B[idxExpiry][idxTenor] = new double[nFix];

				for (int iFix = 0; iFix < nFix; ++iFix)
				{
					// The index is iFix + 1 because entry 0 of tSwap and pSwap is the reference
					// point, and coupon iFix pays at the next entry.
					double tSi = tSwap[idxExpiry][idxTenor][iFix + 1];
					double pSi = pSwap[idxExpiry][idxTenor][iFix + 1];

					B[idxExpiry][idxTenor][iFix] = CIRppFormulas.B(tSRef, tSi, a, sigma);
					A[idxExpiry][idxTenor][iFix] = CIRppFormulas.Ajam(0.0, tSRef, tSi, pSRef, pSi, a, theta, sigma, x0);
				}
			}
		}
	}
}
