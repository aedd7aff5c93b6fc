using TalriTia.Maths.Functions;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Market
{
				/// <summary>
				/// Normal Mixture component parameter as a function of time
				/// </summary>
				public abstract class NormalMixtureParameter : Function             
				{

				/// <summary>
				/// Constraints and mean derivatives rely on Diff, so it must match Value.
				/// </summary>
				public abstract double Diff(double x); // derivative with respect to time

				
				 
				 }
}
