/*
 * Supplies the Hull-White zero-bond call to the affine Jamshidian base as a Black call on the
 * coupon's discount factor, with the strike scaled by PT and a standard deviation of
 * sqrt(varp[i]).
 */
using System;

namespace TalriTia.ClosedForms
{
	public class HullWhiteJamshidianSwaption : AffineJamshidianSwaption
	{
		private double[] varp;

		public HullWhiteJamshidianSwaption(double[] acc_, double[] pSwap_, double[] A_, double[] B_, double[] vp_) : base(acc_, pSwap_, A_, B_)
		{
			varp = vp_.Copy();
		}

		public override double ZBC(int i, double K)
		{
			return BlackFormula.Price(pSwap[i + 1], K * PT, Math.Sqrt(varp[i]), true);
		}
	}
}
