/*
 * Component total variance built from a volatility interpolated over expiry: vol squared times t,
 * so 0.2 at t = 1 gives 0.04.
 */
using System.Linq;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Market
{
		public class SliceVar : NormalMixtureParameter
		{

			private Interpolation interpolation;

		public SliceVar(double[] tGrid, double[] sGrid, string interpolation_, string extrapolation_)		
			{
			interpolation = InterpolationFactory.Get(interpolation_, extrapolation_);
			
			interpolation.SetGrids(tGrid, sGrid);
			}

		public override double Value(double t)
			{
					// total variance from the interpolated volatility
					double fwdVol = interpolation.Interpolate(t);
					return fwdVol*fwdVol*t;
			}

		public override double Diff(double t)
		{
			// finite difference
			double tiny = 0.0001;
			// One-sided forward difference with step 1e-4, so it samples slightly past t.
			return (Value(t + tiny) - Value(t))/tiny;
			}
		
		}
}
