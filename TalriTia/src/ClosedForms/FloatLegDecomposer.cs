/*
 * Computes per-coupon corrections that restate a floating leg, projected on one curve and
 * discounted on another, as single-curve flows. AdjustmentToFlt gives one correction per floating
 * period. AdjustmentToFix moves those corrections onto the fixed coupons according to how the pay
 * schedules line up, as classified by Compatibility, and throws when no supported layout fits.
 */
using TalriTia.Market;
using System;

namespace TalriTia.ClosedForms
{
	public class FloatLegDecomposer
	{
		public static double[] AdjustmentToFlt(YieldCurve discCurve, YieldCurve projCurve, LegSchedule fltSchedule)
		{
			Date[] begin = fltSchedule.AccrualStart;
			Date[] end = fltSchedule.Pay;

			int nFlt = end.Length;

			double[] res = new double[nFlt];
			for (int n = 0; n < nFlt; ++n)
			{
				// This is the ratio of discount growth to projection growth over the period, minus
				// one, so it is 0 when both curves agree. Example: a discount ratio end/begin of
				// 0.99 and a projection ratio of 0.985 give 0.99 / 0.985 - 1 ≈ 0.00508.
				double ratio = discCurve.P(end[n]) / discCurve.P(begin[n]);
				ratio *= projCurve.P(begin[n]) / projCurve.P(end[n]);
				ratio--;
				res[n] = ratio;
			}

			return res;
		}

		public static double[] AdjustmentToFix(YieldCurve discCurve, YieldCurve projCurve, LegSchedule fixSchedule, LegSchedule fltSchedule)
		{
			double[] accrals = fixSchedule.Accrual;
			Date[] payFix = fixSchedule.Pay;
			Date[] beginFlt = fltSchedule.AccrualStart;
			Date[] payFlt = fltSchedule.Pay;

			double[] adjFlt = AdjustmentToFlt(discCurve, projCurve, fltSchedule);

			int nFix = payFix.Length;
			int nFlt = payFlt.Length;

			int compatibility = Compatibility(payFix, payFlt);
			// In case 1 the last fixed coupon keeps 0, because no floating period follows it.
			double[] res = new double[nFix].Set(0.0);

			if (compatibility == 1) // Pay schedules are the same
			{
				for (int iFix = 0; iFix < nFix; ++iFix)
				{
					if (iFix != nFix - 1)
					{
						// Each fixed coupon takes minus the next floating period's correction.
						res[iFix] = -adjFlt[iFix + 1];
					}
				}
			}
			else if (compatibility == 2) // Pay schedule of the fix is a subschedule of the flt
			{
				// Integer division: nFix = 4 and nFlt = 2 give nSteps = 2, so floating coupon 1
				// lands on fixed index 1.
				int nSteps = nFix / nFlt;

				// Starting at second floating coupon
				for (int iFlt = 1; iFlt < nFlt; ++iFlt)
				{
					int idxFix = nSteps * iFlt - 1;
					// Correction applied to previous fixed coupon
					res[idxFix] -= adjFlt[iFlt];
				}
			}
			else if (compatibility == 3) // Pay schedule of the flt is a subschedule of the fixed
			{
				// Example with nFlt = 4, nFix = 2 and nSteps = 2: fixed coupon 0 takes adjFlt[1]
				// rescaled by the discount ratio and adjFlt[2] directly, fixed coupon 1 takes
				// adjFlt[3] rescaled, and floating coupon 3 is skipped because it has no
				// successor.
				int nSteps = nFlt / nFix;
				for (int iFix = 0; iFix < nFix; ++iFix)
				{
					for (int step = 0; step < nSteps; ++step)
					{
						int iFlt = nSteps * iFix + step;
						if (iFlt != nFlt - 1)
						{
							// A floating coupon that closes a block of nSteps is subtracted
							// without the discount-ratio rescaling.
							if ((iFlt + 1) % nSteps == 0)
							{
								res[iFix] -= adjFlt[iFlt + 1];
							}
							else
							{
								double ratio = discCurve.P(payFlt[iFlt]) / discCurve.P(payFix[iFix]);
								// Correction scaling between coupons
								res[iFix] -= adjFlt[iFlt + 1] / ratio;
							}
						}
					}
				}
			}
			else
			{
				throw new Exception("Schedule not handled for multiple curve decomposition");
			}

			return res;
		}

		/// <summary>
		/// Returns 1 when the pay dates are identical, 2 when there are fewer floating dates and
		/// all of them occur among the fixed ones, 3 when there are more floating dates and both
		/// schedules end on the same date, and 0 otherwise.
		/// </summary>
		private static int Compatibility(Date[] payFix, Date[] payFlt)
		{
			int nFix = payFix.Length;
			int nFlt = payFlt.Length;

			int compatibility;
			if (nFlt == nFix)
			{
				compatibility = 1;
				for (int iFlt = 0; iFlt < nFlt; ++iFlt)
				{
					if (payFlt[iFlt] != payFix[iFlt])
					{
						compatibility = 0;
						break;
					}
				}
			}
			else if (nFlt < nFix)
			{
				compatibility = 2;
				for (int iFlt = 0; iFlt < nFlt; ++iFlt)
				{
					int idxFix;
					if (!payFix.Contains(payFlt[iFlt], out idxFix))
					{
						compatibility = 0;
						break;
					}
				}
			}
			else
			{
				compatibility = 3;
				// In this case only the final dates are compared.
				if (payFlt.Back() != payFix.Back())
				{
					compatibility = 0;
				}
			}

			return compatibility;
		}
	}
}
