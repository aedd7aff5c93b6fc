/*
 * Weighted least-squares objective for calibrating the Bloch mixture: SetData turns market vols
 * into Black call prices once, then each Value call rebuilds the time functions from a parameter
 * vector and sums weighted squared gaps between model and market prices over every maturity and
 * strike. SetData must run before Value, since the arrays it fills are null until then.
 */
using System;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Interpolations;
using TalriTia.ClosedForms;


namespace TalriTia.Market
{
		public class BlochNormalMixtureObjective : Function
		{
		private int nComponents;
		private bool shiftMean;
		private bool relative;
		private double[] t;
		private double[] fwd;	
		private double[][] strike;
		private double[][] weight;
		private double[][] mktPrice; // Call price
		private const double threshold = 1e-6;
		private const bool isCall = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public BlochNormalMixtureObjective(int nComponents_, bool shiftMean_, bool relative_ = true)
		{
		nComponents = nComponents_;
		shiftMean = shiftMean_;
		relative = relative_;
		}
		
   		   /// <summary>
	   	    /// Sets the market data and calculates the market call prices
		    /// </summary>
		    /// <param name="t_"></param>
		    /// <param name="fwd_"></param>
		    /// <param name="strike_"></param>
		    /// <param name="mktIV"></param>
		    /// <param name="weight_"></param>
		public void SetData(double[] t_, double[] fwd_, double[][] strike_, double[][] mktIV, 
							         double[][] weight_)
												{
												t = t_.Copy();
												fwd = fwd_.Copy();
												strike = strike_.Copy();
												weight = weight_.Copy();
												
												// Only the first maturity is floored at threshold,
												// so a zero expiry still gives a nonzero Black
												// standard deviation; t = 0 becomes 1e-6.
												t[0] = t_[0] < threshold ? threshold : t_[0];
												int nMaturities = t_.Length;
												if (fwd.Length != nMaturities) throw new Exception("Inconsistent sizes in Normal Mixture Bloch surface objective");
												
												mktPrice = new double[nMaturities][];
												for (int i = 0; i < nMaturities; i++)
													{
													int nStrikes = mktIV[i].Length;
													if (strike_[i].Length != nStrikes || weight[i].Length != nStrikes) throw new Exception("Inconsistent sizes in Normal Mixture Bloch surface objective");
														
														double[] prices = new double[nStrikes];
														// The third Black argument is total standard
														// deviation, vol times sqrt(t): vol 0.2 at t = 4
														// gives 0.4.
														for (int j = 0; j < nStrikes; j++)
														prices[j] = BlackFormula.Price(fwd[i], strike[i][j], mktIV[i][j]*Math.Sqrt(t[i]), isCall); 
													
													mktPrice[i] = prices;
													
												}
												}
    	
		public override double Value(double[] x)
		{
		// Calculate model values from the parameters 
				NormalMixtureParameter[] weights, means, individualStrikes, variances;

				BlochFormula.BlochFunctions(nComponents, shiftMean, x, out weights, out means, out individualStrikes, out variances);

				


				// Calculate arrays of the functional parameters for each maturity

				double[] weight_t = new double[nComponents];
				double[] mean_t = new double[nComponents];
				double[] strike_t = new double[nComponents];
				double[] var_t = new double[nComponents];
				
				
                 double error = 0;
				
				for (int i = 0; i < t.Length; i++)
				{
				// calculate parameter values by maturiy once and for all
				double[] sliceMktPrices = mktPrice[i];
				double[] sliceStrikes = strike[i];
				double[] sliceWeights = weight[i];
				double sliceFwd = fwd[i];
				double sliceT = t[i];
					
					// Component parameters depend only on the maturity, so they are evaluated once
					// per slice and the arrays are reused across strikes and slices.
					for (int j = 0; j < nComponents; j++)
					{
					 weight_t[j] = weights[j].Value(sliceT);
					 mean_t[j] = means[j].Value(sliceT);
					 strike_t[j] = individualStrikes[j].Value(sliceT);
					 var_t[j] = variances[j].Value(sliceT);
					 }
	
				
										for (int j = 0; j < sliceStrikes.Length; j++)
											{
											double sliceMktPC = sliceMktPrices[j];
				
											// model call price
											double sliceModelPC =  SliceNormalMixtureFormula.Price(sliceFwd, sliceStrikes[j], isCall, weight_t, mean_t, strike_t, var_t); 

											// In relative mode the gap becomes a fraction of the
											// market price: model 1.02 against market 1.00 gives
											// 0.02 either way, but 0.12 against 0.10 gives 0.2
											// relative instead of 0.02.
											double difference = sliceModelPC - sliceMktPC;
											if (relative)
												difference /= sliceMktPC;
											
											
											// Each strike adds its weight times the squared gap:
											// weight 2 and gap 0.01 add 0.0002.
											error += sliceWeights[j]*Math.Pow(difference, 2);
										}
				}
				
				
				return error;
				}
		}

}
