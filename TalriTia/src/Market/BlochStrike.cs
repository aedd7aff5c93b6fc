/*
 * Strike shift of one mixture component over time: nu0 times the Bloch ramp f, so it starts at 0
 * when t = 0 and approaches nu0 for large t.
 */
using TalriTia.Maths.Functions;

namespace TalriTia.Market
{
			public class BlochStrike : NormalMixtureParameter
			{
				
				private double nu0;
				private double beta;
				
				public BlochStrike(double nu0_, double beta_)
				{
					nu0 = nu0_;
					beta = beta_;
				}
				
				public override double Value(double t)
				{
					return nu0*BlochFormula.f(t, beta);		
					}

				public override double Diff(double t)
				{
					return nu0*BlochFormula.df(t, beta);		
					}
			
			}
}
