/*
 * Supplies the CIR zero-bond call price to the affine Jamshidian swaption base. ZBC prices the
 * option on the bond for coupon i, passing that coupon's A and B coefficients and the stored model
 * parameters to CIRppFormulas.ZBC.
 */
namespace TalriTia.ClosedForms
{
	public class CIRJamshidianSwaption : AffineJamshidianSwaption
	{
		private double[] tSwap;
		private double a, theta, sigma, x0;
		private bool approx;

		public CIRJamshidianSwaption(
			double[] accruals_,
			double[] tSwap_,
			double[] pSwap_,
			double[] A_,
			double[] B_,
			double a_, double theta_, double sigma_, double x0_, bool approx_) : base(accruals_, pSwap_, A_, B_)
		{
			tSwap = tSwap_.Copy();
			a = a_;
			theta = theta_;
			sigma = sigma_;
			x0 = x0_;
			approx = approx_;
		}

		public override double ZBC(int i, double K)
		{
			// The option runs from time 0 to tSwap[0], and pSwap[i + 1] is the bond paying with
			// coupon i.
			return CIRppFormulas.ZBC(0.0, tSwap[0], PT, pSwap[i + 1], K, A[i], B[i], a, theta, sigma, x0, approx);
		}
	}
}
