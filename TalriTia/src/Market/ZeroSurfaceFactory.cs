/*
 * Maps a model name to a new, uncalibrated surface object; names are compared exactly and
 * case-sensitively, and an unknown name throws.
 */
namespace TalriTia.Market
{
	// Zero surface factory
	///////////////////////////////////////////////////////////////////////////////
	public class ZeroSurfaceFactory
	{
		// Get a surface
		////////////////////
		public static ZeroSurface Get(string type)
		{
			ZeroSurface surface = null;

			// Interpolation surfaces
			if (type == "FlatLinear")
			{
				InterpolatedStrikeZeroSurface interpolated =
					new InterpolatedStrikeZeroSurface("Moneyness",
					"FlatLinear", "Specific");
				// Both interpolated variants use moneyness strikes and V2T time interpolation,
				// differing only in the strike interpolation name.
				interpolated.SetTimeInterpolation("V2T");
				surface = interpolated;
			}
			else if (type == "FlatSpline")
			{
				InterpolatedStrikeZeroSurface interpolated =
					new InterpolatedStrikeZeroSurface("Moneyness",
					"FlatSpline", "Specific");
				interpolated.SetTimeInterpolation("V2T");
				surface = interpolated;
			}

			// Surfaces
			else if (type == "LogNormal")
			{
				surface = new LogNormalSurface("Functional");
			}
			else if (type == "DD")
			{
				surface = new DDSurface("Functional");
			}
			else if (type == "SABR")
			{
				// SABR gets four linear interpolations with constant constraints; FixedSABR below
				// gets three, plus fixedBeta 0.5.
				string[] typeInterpolation = new string[] { "Linear",
					"Linear", "Linear", "Linear" };
				string[] constraintInterpolation = new string[] { "Constant",
					"Constant", "Constant",
					"Constant" };
				surface = new SABRSurface("Functional", typeInterpolation, constraintInterpolation);
			}
			else if (type == "Heston")
			{
				// Each "++" variant differs from its plain form only by passing true to the same
				// constructor.
				surface = new HestonSurface(false);
			}
			else if (type == "Heston++")
			{
				surface = new HestonSurface(true);
			}
			else if (type == "Merton")
			{
				surface = new MertonSurface(false);
			}
			else if (type == "Merton++")
			{
				surface = new MertonSurface(true);
			}
			else if (type == "GlobalSABR")
			{
				surface = new GlobalSABRSurface();
			}
			else if (type == "FixedSABR")
			{
				double fixedBeta = 0.5;
				string[] typeInterpolation = new string[] { "Linear",
					"Linear", "Linear" };
				string[] constraintInterpolation = new string[] { "Constant",
					"Constant", "Constant" };
				surface = new FixedSABRSurface("Functional", typeInterpolation, constraintInterpolation,
					fixedBeta);
			}
			else if (type == "SVI")
			{
				surface = new SliceSVI("Functional");
			}
			else if (type == "SVITS1")
			{
				surface = new SVITS1();
			}
			else if (type == "SVITS2")
			{
				surface = new SVITS2();
			}

			// Normal mixture
			else if (type == "NormalMixture2F")
			{
				// The normal mixture and Bloch variants differ only in the count, 2 or 3, passed
				// to the constructor; both Bloch ones are truncated.
				surface = new SliceNormalMixtureSurface(2, "Functional");
			}
			else if (type == "NormalMixture3F")
			{
				surface = new SliceNormalMixtureSurface(3, "Functional");
			}
			else if (type == "Bloch2F")
			{
				bool isTruncated = true;
				surface = new BlochNormalMixture(2, isTruncated);
			}
			else if (type == "Bloch3F")
			{
				bool isTruncated = true;
				surface = new BlochNormalMixture(3, isTruncated);
			}
			else
			{
				throw new System.Exception("Invalid volatility surface type: " + type);
			}

			return surface;
		}
	}
}
