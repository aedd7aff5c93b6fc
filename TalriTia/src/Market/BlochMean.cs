/*
 * Mean shift of one mixture component over time: mu0 times the Bloch ramp f, which is 0 at t = 0
 * and tends to 1 as t grows.
 */
using TalriTia.Maths.Functions;

namespace TalriTia.Market
{
			public class BlochMean : NormalMixtureParameter
			{
				
				private double mu0;
				private double beta;
				
				public BlochMean(double mu0_, double beta_)
				{
					mu0 = mu0_;
					beta = beta_;
				}
				
				public override double Value(double t)
				{
					return mu0*BlochFormula.f(t, beta);		
					}

				public override double Diff(double t)
				{
					return mu0*BlochFormula.df(t, beta);		
					}
			
			}
}
