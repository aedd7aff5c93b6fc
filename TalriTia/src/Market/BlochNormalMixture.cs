using TalriTia.ClosedForms;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Optimization;

namespace TalriTia.Market
{
			/// <summary>
		/// Normal Mixture with Bloch formula surface
		/// </summary>
		public class BlochNormalMixture : NormalMixtureSurface
		{
		private bool shiftMean;
		private BlochNormalMixtureObjective objective;
		private BlochNormalMixtureConstraint constraint;
		private Fitness fitness;
		private string optimizerType;
		private int maxIter;


		private double[] lwBound;
		private double[] upBound;
		private double[] initPoint;
		
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nComponents_"></param>
		public BlochNormalMixture(int nComponents_, bool shiftMean_) : base(nComponents_, "FUNCTIONAL")
		{
		    type = "Bloch";
			
			
			shiftMean = shiftMean_;
			bool relative = false;
			
			// Absolute price errors, so the vega weights set in Calibrate apply to plain price
			// differences.
			objective = new BlochNormalMixtureObjective(nComponents, shiftMean, relative);
			
			// Must run before the constraint is built, because the constraint takes the bounds
			// arrays.
			SetRanges();
			constraint = new BlochNormalMixtureConstraint(lwBound, upBound, nComponents, true);
			// Skips the 40-point increasing-variance check in the constraint. Only the bounds, the
			// first weight and the first shift are tested.
			constraint.SetCheckForwardVariance(false);
			fitness = new Fitness(objective, constraint, false);
			
			
			optimizerType = "DE";
			
			maxIter = 10000;	
			
			
			
		}


        /// <summary>
        ///     Takes a point for the given parameters and converts back to the appropriate format
        /// </summary>
        /// <returns></returns>
        private void SetParameters(double[] p)
        {
            NormalMixtureParameter[] weight_, mean_, strike_, var_;
            
            BlochFormula.BlochFunctions(nComponents, shiftMean, p, out weight_, out mean_, out strike_, out var_);

            
			SetComponents(weight_, mean_, strike_, var_);

        }


        /// <summary>
        ///     Calibrates the surface to the market implied volatilities using vega weights
        /// </summary>
        /// <param name="times"></param>
        /// <param name="forwards"></param>
        /// <param name="strikes"></param>
        /// <param name="impliedVols"></param>
        /// <param name="atmIdx"></param>
        /// <returns></returns>
        /// 

        // IN ORDER TO CALIBRATE, NEED ONLY TO SET HERE THE DATA FOR THE OBJECTIVE FUNCTION 
        // AND THEN PASS IT AS ARGUMENT TO THE OPTIMIZER
        // 
        // P.E. IF WE WANT TO CALIBRATE WITH VEGA WE NEED TO 
        // - PASS VEGAS AS WEIGHTS TO THE OBJECTIVE FUNCTION 
        // - SET "RELATIVE" TO FALSE

        public override void Calibrate(double[] times, double[] forwards, double[][] strikes,
            double[][] impliedVols, int[] atmIdx)
        {
			
			base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);
            
			double[][] nonNegativeStrikes, relevantMktIVs;

            // The vegas below are taken from the stripped arrays, so strike and vol indices match.
            StripNegativeStrikes(strikes, impliedVols, out nonNegativeStrikes, out relevantMktIVs);

			
			
			//CALCULATE WEIGHTS
			//
            int nSlices = times.Length;
            double[][] weights = new double[nSlices][];

            
			for (int i = 0; i < nSlices; i++)
            {
                double t = times[i];
                int n = relevantMktIVs[i].Length;

				double[] sliceWeights = new double[n];

				// Black vega at the market vol, so strikes near the forward, where vega is
				// largest, dominate the squared price error.
				for (int j = 0; j < n; j++)
					sliceWeights[j] = BlackFormula.Vega(forwards[i], nonNegativeStrikes[i][j], relevantMktIVs[i][j], t);
				
				weights[i] = sliceWeights;
				
			}

			// Market data must be set before Minimize, since the objective prices against it.
			objective.SetData(times, forwards, nonNegativeStrikes, relevantMktIVs, weights);			

			// Dimension 7n-2 is five parameters for the first component and seven for each other
			// one; n = 2 gives 12.
			Optimizer optimizer = OptimizerFactory.Get(optimizerType, maxIter, 7*nComponents - 2);
			
			optimizer.SetInitializationRange(lwBound, upBound);
            // The optimizer starts from the single point initPoint.
            optimizer.SetInitialPopulation((new double[1][]).Set(initPoint));
           
			double[] final = optimizer.Minimize(fitness).Coordinate;
			SetParameters(final);



		
		}

		/// <summary>
		/// One set of ranges for all proxies with flexible structure for n components
		/// </summary>
		private void SetRanges()
		{
        

		int n = 7*nComponents - 2;

		// Allocate memory

			lwBound = new double[n];
			upBound = new double[n];
			initPoint = new double[n];
		
		// The first component uses beta, a, b, c, d at indices 0 to 4. Its weight and shift are
		// derived in GetParameters.
		int i = 	0;
			
		// Parameter structure is 
		// [beta_1, a_1, b_1, c_1, d_1,	w_2, shift_2, beta_2, a_2, b_2, c_2, d_2, w_3, shift_3, beta_3, a_3, b_3, c_3, d_3, ...]
		//	where there are n components
	    //
		// The weight of the first component is 1 - sum(w_j) for j = 2,...,n


		lwBound[0] = 1.0;
		upBound[0] = 10.0;
		initPoint[0] = 2;

		lwBound[1] = 0.0;		
		upBound[1] = 1.5;
		initPoint[1] = 0.1;

		lwBound[2] = 1.0;
		upBound[2] = 10.0;
		initPoint[2] = 2;

		lwBound[3] = 0.1;
		upBound[3] = 10.0;
		initPoint[3] =1.0;
						
		lwBound[4] = 0.0;		
		upBound[4] = 1.5;
		initPoint[4] = 0.1;
		
		

		// Component j > 0 starts at index 7j-2 with w, shift, beta, a, b, c, d; for j = 1 that is
		// indices 5 to 11.
		for (int j = 1; j < nComponents; j++)
		{
			// w_j
			i = 7*j-2;
			lwBound[i] = 0.0;
			// Each weight is capped on its own. A sum above 1 is rejected by the constraint
			// through the first weight.
			upBound[i] = 0.9999;
			initPoint[i] = 0.1;

			i = 7*j-1;			
			// Keeps 1 + shift positive, as the shift scales the forward or the strike.
			lwBound[i] = -1 + 0.001;			
			upBound[i] = 2.0;
			initPoint[i] = 0.0;

			i = 7*j-0;			
			lwBound[i] = 1.0;			
			upBound[i] = 10.0;
			initPoint[i] = 2;

			i = 7*j+1;			
			lwBound[i] = 0.0;			
			upBound[i] = 1.5;
			initPoint[i] = 0.1;

			i = 7*j+2;			
			lwBound[i] = 1.0;			
			upBound[i] = 10.0;
			initPoint[i] = 2;

			i = 7*j+3;			
			lwBound[i] = 0.1;			
			upBound[i] = 10.0;
			initPoint[i] =1.0;

			i = 7*j+4;			
			lwBound[i] = 0.0;			
			upBound[i] = 1.5;
			initPoint[i] = 0.1;

		}

		}

    }
}
