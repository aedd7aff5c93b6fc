using System;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Market
{
			/// <summary>
			/// Normal Mixture by maturity implied vol surface
			/// </summary>
			public class SliceNormalMixtureSurface : NormalMixtureSurface
			{
			
			
			// For now the default structure takes a fixed nComponents
			// structure, same number for every maturity
			
			string[] interpolations;
			string[] extrapolations;		
			SliceCalibrator calibrator;		




			
			/// <summary>
			/// Order is weight, mean, variance. The variance grid holds volatilities, which
			/// SliceVar squares and scales by t.
			/// </summary>
			private string[] dfltInterpolations = { "FlatSpline", "FlatSpline", "Volatility"};
			private string[] dfltExtrapolations = { "Constant", "Constant",  "Constant"};
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="nComponents_"></param>
			public SliceNormalMixtureSurface(int nComponents_, string timeDirectionType) : base(nComponents_, timeDirectionType)
			{
			SetInterpolations(dfltInterpolations, dfltExtrapolations);
			calibrator = new SliceNormalMixtureCalibrator(nComponents);
			}
			
						public SliceNormalMixtureSurface(int nComponents_, string timeDirectionType, string[] interpolations, string[] extrapolations) : base(nComponents_, timeDirectionType)
			{
			SetInterpolations(interpolations, extrapolations);
			
			calibrator = new SliceNormalMixtureCalibrator(nComponents);
			}
			
			private void SetInterpolations(string[] interpolations_, string[] extrapolations_)
				{
                    type = "SliceNormalMixture";

                    // Data sizes
                    if (interpolations_.Length != 3 || interpolations_.Length != 3)
					throw new Exception("Invalid sizes in interpolations in NormalMixture surface");

					// Allocate memory
					interpolations = interpolations_.Copy();
					extrapolations = extrapolations_.Copy();
					}

			/// <summary>
			/// p is indexed by parameter, then maturity: p[k] holds parameter k on tGrid. Component
			/// i &gt; 0 reads p[3i-2], p[3i-1] and p[3i]; component 0 reads only p[0].
			/// </summary>
			private void SetCalibratedParameters(double[] tGrid, double[][] p)
			{
				SetExpiryAxis(tGrid);
				
				
			// allocate memory
			weight = new NormalMixtureParameter[nComponents];
			mean = new NormalMixtureParameter[nComponents];
			strike = new NormalMixtureParameter[nComponents];
			var = new NormalMixtureParameter[nComponents];
		
		
							// estimate global parameters and store
				for (int i = 0; i < nComponents; i++)
							{
							if (i == 0)
							//
							// the initial weight and mean are not parameters to be calibrated
							// thus they do not feature amongst the slice calibrated parameters
							//
							// they are imposed by a constraint of the RiskMetrics approach
							{
							// W, DWDt, Mu and DMuDt derive component 0, so these null entries are
							// never read.
							weight[i] = null;
							mean[i] = null;
							}
							else
							{
							weight[i] = new SliceWeight(tGrid, p[3*i-2], interpolations[0], extrapolations[0]);
							mean[i] = new SliceMean(tGrid, p[3*i-1], interpolations[1], extrapolations[1]);
							}
								
							// Nu and DNuDt return 0, so strike entries are never read.
							strike[i] = null;
							var[i] = new SliceVar(tGrid, p[3*i], interpolations[2], extrapolations[2]);
							}
			}		
			
			

			
			protected override double W(int i, double t)
				{
				if (i == 0)
				{
				// first parameter is the leftover probability measure
				double weight_0 = 1.0;
				// For example, w_2 = 0.2 and w_3 = 0.1 give w_1 = 0.7.
				for (int j = 1; j < nComponents; j++)
					weight_0 -= weight[j].Value(t);
					
				return weight_0;
				}
				
				
				
			return weight[i].Value(t);
			}

			protected override double DWDt(int i, double t)
				{
				if (i == 0)
				{
				// first parameter is the leftover probability measure
				double weight_0 = 0;
				// The derivative of 1 - sum w_j is -sum w_j'.
				for (int j = 1; j < nComponents; j++)
					weight_0 -= weight[j].Diff(t);
					
				return weight_0;
				}
				
				
				 return weight[i].Diff(t);
			}

			protected override double Mu(int i, double t)
				{
				if (i == 0)
				// for the risk metrics condition to hold we have a positive constraint in the surface
				{
				double weight_def_mean = 0, weight_sum = 1;
				for (int j = 1; j < nComponents; j++)
					{
					double weight_j_t = weight[j].Value(t);
					weight_sum -= weight_j_t;
					weight_def_mean -= weight_j_t*mean[j].Value(t);
					}
				// The mean of component 0 makes sum w_i·mu_i zero at t. For example, w_1 = 0.8,
				// w_2 = 0.2 and mu_2 = 0.1 give mu_1 = -0.025.
				return weight_def_mean/weight_sum;
				}
				
				
			return mean[i].Value(t);
			}

			protected override double DMuDt(int i, double t)
				{
				if (i == 0)
				// for the risk metrics condition to hold we have a positive constraint in the surface
				{
				double weights_def_mean = 0, weights_def = 0, weights_sum = 1, weights_mean_def = 0;
				for (int j = 1; j < nComponents; j++)
					{
					double weight_j_t = weight[j].Value(t);
					double weight_j_t_diff = weight[j].Diff(t);
					double mean_j_t = mean[j].Value(t);
					double mean_j_t_diff = mean[j].Diff(t);
					
					weights_def_mean += (weight_j_t*mean_j_t_diff + weight_j_t_diff*mean_j_t) ;

					weights_sum -= weight_j_t;
					
					weights_mean_def += weight_j_t*mean_j_t;
					weights_def -= weight_j_t_diff;
					}
					
				// With S = 1 - sum w_j and A = sum w_j·mu_j, mu_1 = -A/S, and its derivative is
				// (-A' + S'·A/S)/S.
				return (-weights_def_mean + weights_def*weights_mean_def/weights_sum)/weights_sum;
				}
				
				return mean[i].Diff(t);
			}

			protected override double Nu(int i, double t)
				{
				return 0.0;
				}

			protected override double DNuDt(int i, double t)
				{


						  return 0.0;
				}

			/// <summary>
			/// Performs the caliration
			/// </summary>
			/// <param name="times"></param>
			/// <param name="forwards"></param>
			/// <param name="strikes"></param>
			/// <returns></returns>
			public override void Calibrate(double[] times, double[] forwards, double[][] strikes,
                                double[][] impliedVols, int[] atmIdx)
			{
				base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);


				double[][] nonNegativeStrikes, relevantMktIVs;

                StripNegativeStrikes(strikes, impliedVols, out nonNegativeStrikes, out relevantMktIVs);
				// Negative strikes are removed before slice fitting. The grid is still the full
				// times array, one entry per slice.
				double[][] pMatrix = SliceCalibration(calibrator, times, forwards, nonNegativeStrikes, relevantMktIVs);
			
				SetCalibratedParameters(times, pMatrix);
				
			}
			
			}
}
