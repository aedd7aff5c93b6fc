using System;
using TalriTia.ClosedForms;
using TalriTia.Maths.Distributions;

namespace TalriTia.Market
{
			/// <summary>
			/// Normal Mixtureimplied vol surface
			/// </summary>
			public class NormalMixtureSurface : SeparableZeroSurface
			{
			
			
			// general case
			protected int nComponents;
			/// <summary>
			/// Time functions per component. Subclasses may leave entries null if they override the
			/// matching accessor.
			/// </summary>
			protected NormalMixtureParameter[] weight;
			protected NormalMixtureParameter[] mean;
			protected NormalMixtureParameter[] strike;
			protected NormalMixtureParameter[] var;
	
			// cached quantities for fast calculation
			private double[] weights;
			private double[] means;
			private double[] strikes;
			private double[] vars;
			
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="nComponents_"></param>
			public NormalMixtureSurface(int nComponents_, string timeDirectionType) : base(timeDirectionType, false, 1)
			{
			nComponents = nComponents_;

			// Allocate Memory (isn't necessary but could be efficient for optimising speed of calibration)
			weights = new double[nComponents];
			means = new double[nComponents];
			strikes = new double[nComponents];
			vars = new double[nComponents];

			// Set down model as a vol surface as we are only using this to model option prices
			modelVol = false;
			}
			
			public void SetComponents(NormalMixtureParameter[] weight_, NormalMixtureParameter[] mean_, NormalMixtureParameter[] strike_, NormalMixtureParameter[] var_)
				{
                weight = weight_;
                mean = mean_;
                strike = strike_;
                var = var_;
				if (weight.Length != nComponents || mean.Length != nComponents || strike.Length != nComponents || var.Length != nComponents)
					throw new Exception("Mismatch in number of parameters in Normal Mixture surface");

				}

			/// <summary>
			/// Caches cumulative properties if t has changed
			/// </summary>
			/// <param name="t"></param>
            public override void Cache(double t)
            {
			// Fills the arrays read by ForwardPriceWithCache, Density and Cumulative. Callers of
			// ForwardPriceWithCache must call Cache(t) first.
			for (int j = 0; j < nComponents; j++)
				{
				weights[j] = W(j, t);
				means[j] = Mu(j, t);
				strikes[j] = Nu(j, t);
				vars[j] = V(j, t);
				}
				
			}

			public override double ForwardPrice(double t, double x, double fwd, bool isCall) // Works for any surface
				{
				Cache(t);
				return ForwardPriceWithCache(t, x, fwd, isCall);
				}
					
			public override double ForwardPriceWithCache(double t, double x, double fwd, bool isCall) // Works for any surface
				{
				
				double value = 0;
				
                double F = fwd*x;
				for (int i = 0; i < nComponents; i++)
					{
					// The component forward is fwd·(1 + mu_i) and the component strike is fwd·x·(1
					// + nu_i), so x is strike over forward.
					double fwdMean = fwd*(1.0 + means[i]);
					double fwdStrike = F*(1.0 + strikes[i]);

					// vars holds total variance, so its root is the Black std dev.
					double bsValue = BlackFormula.Price(fwdMean, fwdStrike, Math.Sqrt(vars[i]), isCall);

					value += weights[i]*bsValue;
				
				}
		
				return value;

				}
			
			
			/// <summary>
			/// Value of density function
			/// </summary>
			/// <param name="t"></param>
			/// <param name="fwd"></param>
			/// <param name="strike"></param>
			/// <returns></returns>
			public override double Density(double t, double fwd, double strike)
				{
				// The variance functions shown are 0 at t = 0, which would make std 0 in the
				// divisions below.
				if (t.EqualTo(0, epsilon)) throw new Exception("Cannot calculate probability density at t = 0 in Normal Mixture surface");
				
				// Cache values
                Cache(t);

			double density = 0;
				for (int i = 0; i < nComponents; i++)
				{
					double std = Math.Sqrt(vars[i]);
					double nu_i = 1.0 + strikes[i];
					
					// d is ln(F_i/(K·nu_i))/std - std/2, with F_i = fwd·(1 + mu_i).
					double d1 = Math.Log(fwd*(1.0 + means[i])/strike/nu_i)/std - 0.5*std;
					
					double density_i = Math.Exp(-0.5*d1*d1)/Math.Sqrt(2*Math.PI);
					
					// nu_i·φ(d)/(K·std) is the second strike derivative of a Black call struck at
					// K·nu_i. The 1/K is applied after the loop.
					density += weights[i]*density_i/std*nu_i;
					
					}		
					
				return density/strike;
				}
			

			
			/// <summary>
			/// Cumulative function
			/// </summary>
			/// <param name="t"></param>
			/// <param name="fwd"></param>
			/// <param name="strike"></param>
			/// <returns></returns>
			public override double Cumulative(double t, double fwd, double strike)
				{

				if (t.EqualTo(0, epsilon)) throw new Exception("Cannot calculate probability density at t = 0 in Normal Mixture surface");
				
				// Cache values
				Cache(t);
				
				// calculate the weighted average Cumulative values of the probabilities
				double cumulative = 0;
				NormalDistribution normal = new NormalDistribution();
				for (int i = 0; i < nComponents; i++)
					{
					double std = Math.Sqrt(vars[i]);
					double nu_i = 1.0 + strikes[i];
					
					double d1 = Math.Log(fwd*(1.0 + means[i])/strike/nu_i)/std - 0.5*std;
					
					// Weighted nu_i·N(-d) per component, using the same d as Density.
					cumulative += weights[i]*normal.Cumulative(-d1)*nu_i;
				
				}		
					
				return cumulative;
				}			
			
			
			protected virtual double W(int i, double t)
				{
				return weight[i].Value(t);
				}

				protected virtual double DWDt(int i, double t)
				{

						 return weight[i].Diff(t);
				}

			protected virtual double Mu(int i, double t)
				{
				return mean[i].Value(t);
				}

			protected virtual double DMuDt(int i, double t)
				{


						  return mean[i].Diff(t);
				}

			protected virtual double Nu(int i, double t)
				{
				return strike[i].Value(t);
				}

			protected virtual double DNuDt(int i, double t)
				{


						  return strike[i].Diff(t);
				}

			private double V(int i, double t)
				{
				return var[i].Value(t);
				}

			private double DVDt(int i, double t)
				{


						  return var[i].Diff(t);
				}
			
			
   
			}
}
