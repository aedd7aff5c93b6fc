/*
 * Component weight over expiry taken straight from an interpolation of calibrated slice weights;
 * the derivative is a forward difference with step 1e-4.
 */
using TalriTia.Maths.Functions;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Market
{
		public class SliceWeight : NormalMixtureParameter
		{
		private Interpolation interpolation;

		public SliceWeight(double[] tGrid, double[] wGrid, string interpolation_, string extrapolation_)		
			{

			interpolation = InterpolationFactory.Get(interpolation_, extrapolation_);
			interpolation.SetGrids(tGrid, wGrid);
		}

		public override double Value(double t)
			{
			return interpolation.Interpolate(t);
			}

		public override double Diff(double t)
			{
			// finite difference
			double tiny = 0.0001;
			return (Value(t + tiny) - Value(t))/tiny;
			}

		
		}
}
