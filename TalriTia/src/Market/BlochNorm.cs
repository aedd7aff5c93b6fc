/*
 * Normaliser for the Bloch weights: the sum over components of w0_i divided by the ramp f(t,
 * beta_i), so that the time-dependent weights can be made to add up to one.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Market
{
			public class BlochNorm : NormalMixtureParameter
			{
				
				private double[] w0;
				private double[] beta;
				private int nComponents;
				
				public BlochNorm(double[] w0_, double[] beta_)
				{
					w0 = w0_.Copy();
					beta = beta_.Copy();
					nComponents = w0.Length;
					if (beta.Length != nComponents) throw new Exception("Parameter sizes do not match in Normal Mixture Bloch Norm component");
				}
				
				public override double Value(double t)
				{
				double n = 0;
				for (int i = 0; i < nComponents; i++)
					n += w0[i]/BlochFormula.f(t, beta[i]);

				return n;
				}
				
				public override double Diff(double t)
				{
				double n = 0;
				for (int i = 0; i < nComponents; i++)
				{
					double f = BlochFormula.f(t, beta[i]);
					// The derivative of w0/f is -w0 f'/f^2, summed over every component.
					n += -w0[i]/(f*f)*BlochFormula.df(t, beta[i]);
				}
				
				return n;
				}
			
			}
}
