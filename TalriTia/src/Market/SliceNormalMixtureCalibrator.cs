/*
 * Sets up per-maturity calibration of a normal mixture: a price objective, a bounds-plus-mixture
 * constraint, vega weights, parameter ranges and a differential evolution optimizer.
 */
using TalriTia.ClosedForms;
using TalriTia.Maths.Optimization;

namespace TalriTia.Market
{
		public class SliceNormalMixtureCalibrator : SliceCalibrator
		{

		public SliceNormalMixtureCalibrator(int nComponents)
		{
			// find default ranges
			double[] lwBound, upBound, initPoint;
			SetRanges(nComponents, out lwBound, out upBound, out initPoint);
		
			SliceObjective sliceObjective = new PriceSliceObjective(new SliceNormalMixtureFormula(nComponents), false);
			bool vegaWeights = true;
			Set(new SliceNormalMixtureConstraint(lwBound, upBound, nComponents), sliceObjective, vegaWeights, lwBound, upBound, initPoint);
		}
		
		protected override Optimizer Optimizer()
		{
			// Differential evolution with fixed settings; the third argument grows with the
			// parameter count, 5 per parameter.
			int maxIter = 100000;
			int populationMultiplier = 1000;

		    return new DifferentialEvolution(maxIter, populationMultiplier, 5*nParameters, 0.9, 0.9);
		
		}

		private void SetRanges(int nComponents, out double[] lwBound, out double[] upBound, out double[] initPoint)
			{
		// Layout is v_1 at index 0, then for each later component j (counted from 0) w_j, m_j, v_j
		// at 3j-2, 3j-1 and 3j; three components give seven parameters.
		int n = 3*nComponents - 2;

		// Allocate memory

			lwBound = new double[n];
			upBound = new double[n];
			initPoint = new double[n];
		
		// Main parameters here
		
		int i = 	0;

		i = 0;
		// v_1 initial var
		lwBound[i] = 0.0;
		upBound[i] = 1.0;
		initPoint[i] = 0.2;
		

		// w_1 and m_1 are not parameters, they follow from the constraints
		
		for (int j = 1; j < nComponents; j++)
		{
			// w_j
			i = 3*j-2;
			lwBound[i] = 0.0;
			upBound[i] = 0.99;
			initPoint[i] = 0.2;

			// m_j
			i = 3*j-1;			
			lwBound[i] = -0.99;			
			upBound[i] = 2.0;
			initPoint[i] = 0.0;
			
			// v_j
			i = 3*j;			
			lwBound[i] = 0.0;			
			upBound[i] = 1.0;
			initPoint[i] = 0.2;
		}

		}


		}
}
