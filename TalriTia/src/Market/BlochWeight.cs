/*
 * Weight of one component at time t: its raw weight over its own Bloch ramp, divided by the norm
 * over all components, so the weights across components sum to one at each t.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Market
{
			public class BlochWeight : NormalMixtureParameter
			{
				
				private int component;
				
				private int nComponents;
				private double[] w0;
				private double[] beta;
				private NormalMixtureParameter norm;	
				
				public BlochWeight(int component_, double[] w0_, double[] beta_)
				{
					component = component_;
					w0 = w0_.Copy();
					beta = beta_.Copy();
					nComponents = w0.Length;
					if (beta.Length != nComponents) throw new Exception("Parameter sizes do not match in Normal Mixture Bloch weight component");
					norm = new BlochNorm(w0, beta);
				}
				
				public override double Value(double t)
				{
					return w0[component]/(BlochFormula.f(t, beta[component])*norm.Value(t));
					}
				
				public override double Diff(double t)
				{
					double f = BlochFormula.f(t, beta[component]);
					double norm_ = norm.Value(t);
					double denominator = f*norm_;
					
					// Quotient rule on w0/(f*N): minus w0 times (f N' + f' N) over (f N) squared.
					return -w0[component]/(denominator*denominator)*(f*norm.Diff(t) + BlochFormula.df(t, beta[component])*norm_);

				}
			
			}
}
