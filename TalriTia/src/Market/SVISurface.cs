using ClosedForms = TalriTia.ClosedForms;

namespace TalriTia.Market
{
	// SVI zero surface base class //////////////////////////////////////////
	public abstract class SVISurface : SeparableZeroSurface
	{

		//**********
		// PROPERTIES
		//**********

		// SVI slice at the cached time: variance a + b * (r * l + sqrt(l^2 + s^2)), l = ln(x) - m
		protected double a;
		protected double b;
		protected double r;
		protected double m;
		protected double s;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVISurface(string timeDirectionType, bool calculableAtZero_)
			: base(timeDirectionType, calculableAtZero_)
		{
		}


		//**********
		// OPERATOR METHODS
		//**********

		// Volatility of the cached slice
		////////////////////
		public override double VolatilityWithCache(double t, double x)
		{
			// a, b, r, m and s come from the last Cache (or CalculateAtExpiry) call.
			return ClosedForms.SVIFormula.Volatility(t, x, a, b, r, m, s);
		}
	}
}
