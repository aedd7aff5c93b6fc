using System;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Market
{
		public class SliceMean : NormalMixtureParameter
		{
		private double[] tGrid;
		    private double[] mGrid;
             private Interpolation interpolation;

		public SliceMean(double[] tGrid_, double[] mGrid_, string interpolation_, string extrapolation_)		
			{
				// The mean is pinned to 0 at t = 0. A zero first maturity must carry mean 0;
				// otherwise the point (0, 0) is prepended. For example, t = (0.5, 1) and m = (0.1,
				// 0.2) become t = (0, 0.5, 1) and m = (0, 0.1, 0.2).
				int n = tGrid_.Length;	

				// Process inputes AKA Data sizes
				if (mGrid_.Length != n)
                throw new Exception("Invalid sizes in Normal Mixture by maturity");




				// deal with a zero maturity
				if (tGrid_[0].EqualTo(0.0, 1e-13))
					{
					// a non-zero mean at t = 0 is not acceptable
					if (!mGrid_[0].EqualTo(0.0, 1e-13))
					throw new Exception("Mean/Strike parameter not acceptable in Normal Mixture by maturity");
					
				// force memory allocation
				tGrid = tGrid_.Copy();
				mGrid = mGrid_.Copy();
					
					}
				else
					{
					// Append aditional t = 0 point to the tGrid
					// allocate memory
					tGrid = new double[n+1];
					mGrid = new double[n+1];
					tGrid[0] = 0;
					mGrid[0] = 0;

					for (int i = 0; i < n; i++)
						{
						tGrid[i+1] = tGrid_[i];
						mGrid[i+1] = mGrid_[i];
						}
					}
					


		interpolation = InterpolationFactory.Get(interpolation_, extrapolation_);
		interpolation.SetGrids(tGrid, mGrid);
		}

		public override double Value(double t)
			{
			return interpolation.Interpolate(t);
			}

		public override double Diff(double t)
			{
			// finite difference
			double tiny = 0.0001;
			// Forward difference with step 1e-4, reading the curve just beyond t.
			return (Value(t + tiny) - Value(t))/tiny;
			}

}
}
