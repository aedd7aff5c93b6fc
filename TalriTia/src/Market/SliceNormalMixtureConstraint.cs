using System;
using TalriTia.ClosedForms;
using TalriTia.Maths.Functions;

namespace TalriTia.Market
{


		/// <summary>
		/// Accepts a per-maturity mixture parameter vector only if it is within bounds, gives a
		/// first weight of at least eps and a first mean above -0.99999999, and, when forward
		/// variance is checked, gives every component more total variance at the new expiry than at
		/// the previous one. Update must be called with the previous slice before Satisfied can
		/// apply that last check.
		/// </summary>
		public class SliceNormalMixtureConstraint : SliceZeroSurfaceConstraint
		{

		int nComponents;

		private double[] previousVariance;
		
		const double eps = 0.00000001;
		
		public SliceNormalMixtureConstraint(double[] lwBound_, double[] upBound_, int nComponents_, bool deathPenalty_ = true) : 
		base(lwBound_, upBound_, deathPenalty_)
            {
			
			nComponents = nComponents_;
			int n = 3*nComponents - 2;
			if (lwBound.Length != n || upBound.Length != n)
					throw new Exception("The number of parameters should be 3n-2 for Normal Mixture by maturity with n components");
			
			
			previousVariance = new double[nComponents];
			}
		
		/// <summary>
		/// implements Omberg's variance theorem - very simple but works for all NormalMixtures
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
        public override bool Satisfied(double[] x)
			{
			// Returns true if bounds are satisfied
					bool satisfied = base.Satisfied(x);
					
				if (satisfied)
				{
				double[] w, m, v;
				if (!SliceNormalMixtureFormula.GetParameters(nComponents, x, out w, out m, out v, true)) satisfied = false;
				
				if (satisfied && w[0] < eps) satisfied = false;	
				
				// distribution likelihood
				if (satisfied && m[0] < -0.99999999) satisfied = false;
				
				// Check forward variance to be increasing
				if (satisfied && checkForwardVariance)
					{
					// Total variance is v squared times expiry: v = 0.2 at previousT = 1 stores
					// 0.04, so at newT = 2 each v must exceed about 0.1414.
					for (int i = 0; i < nComponents && satisfied; i++)
						satisfied = v[i]*v[i]*newT > previousVariance[i];

					}
				}

				return satisfied;
			
			}
		


        public override void Update(double previousT_, double[] previousPoint, double newT_)
		    {
				previousT = previousT_;
				newT = newT_;
				
				if (checkForwardVariance)
					{
					double[] w, m, v;
					// Throws rather than rejecting if the previous point does not decode into
					// valid parameters.
					if (!SliceNormalMixtureFormula.GetParameters(nComponents, previousPoint, out w, out m, out v)) throw new Exception("The constraint could not be imposed in Normal Mixture by maturity");
					
					for (int i = 0; i < nComponents; i++)
						previousVariance[i] = v[i]*v[i]*previousT;
						}

			}
		
		
		
		}
}
