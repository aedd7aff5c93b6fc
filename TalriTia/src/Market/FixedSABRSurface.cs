using ClosedForms = TalriTia.ClosedForms;

namespace TalriTia.Market
{
	// SABR zero surface with beta fixed ////////////////////////////////////
	public class FixedSABRSurface : SABRSurface
	{
		// Constructor
		////////////////////
		public FixedSABRSurface(string timeDirectionType, string[] typeInterpolation,
			string[] constraintInterpolation, double fixedBeta) : base(timeDirectionType)
		{
			type = "FixedSABR";

			// Order rAlpha, nu, rho as FixedSABRFormula takes them; beta stays at fixedBeta.
			formula = new ClosedForms.FixedSABRFormula(fixedBeta);
			calibrator = new SABRCalibrator(formula,
				new double[3] { 0.001, 0.0, -0.999 },
				new double[3] { 2.0, 5.0, 0.999 },
				new double[3] { 0.2, 0.5, 0.0 });
			SetInterpolations(typeInterpolation, constraintInterpolation);
		}
	}
}
