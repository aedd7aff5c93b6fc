/*
 * Computes Hull-White swaption implied-volatility approximations. Coupon discount factors weight B
 * from the reference time to each payment, and the sum is normalised by the annuity. IV scales
 * this by the square root of the rate variance up to the reference time. IVRatio compares two
 * tenors at one maturity, so the variance cancels.
 */
using TalriTia.Valuation;
using System;

namespace TalriTia.ClosedForms
{
	public class HullWhitePelsserSwaption
	{
		public static double IV(int maturity, int tenor, double[][][] tSwap, double[][] annuities, double[][][] discCoupons, HWVolatility vol)
		{
			double[] tswap = tSwap[maturity][tenor];
			double tSRef = tswap[0];

			double[] discCouponsi = discCoupons[maturity][tenor];
			int n = discCouponsi.Length;

			double totalVarRate = vol.VarRate(0.0, tSRef);
			double cSum = 0.0;
			for (int i = 0; i < n; ++i)
			{
				cSum += discCouponsi[i] * vol.B(tSRef, tswap[i + 1]);
			}

			cSum /= annuities[maturity][tenor];

			// Equal to |cSum| * sqrt(totalVarRate).
			return Math.Sqrt(cSum * cSum * totalVarRate);
		}

		public static double IVRatio(int maturity, int tenor1, int tenor2, double[][][] tSwap, double[][] annuities, double[][][] discCoupons, HWVolatility vol)
		{
			double[] tswap1 = tSwap[maturity][tenor1];
			// Tenor1's reference time is used for both tenors.
			double tSRef = tswap1[0];

			double[] discCouponsi = discCoupons[maturity][tenor1];
			int n = discCouponsi.Length;

			double cSum1 = 0.0;
			for (int i = 0; i < n; ++i)
			{
				cSum1 += discCouponsi[i] * vol.B(tSRef, tswap1[i + 1]);
			}

			double iv1 = cSum1 / annuities[maturity][tenor1];

			double[] tswap2 = tSwap[maturity][tenor2];

			discCouponsi = discCoupons[maturity][tenor2];
			n = discCouponsi.Length;

			double cSum2 = 0.0;
			for (int i = 0; i < n; ++i)
			{
				cSum2 += discCouponsi[i] * vol.B(tSRef, tswap2[i + 1]);
			}

			double iv2 = cSum2 / annuities[maturity][tenor2];

			// Example: weighted sums per annuity of 4.2 and 7.5 give 4.2 / 7.5 = 0.56.
			return iv1 / iv2;
		}
	}
}
