/*
 * Holds three settable doubles, T, A and S, without logic.
 */
namespace TalriTia.Valuation
{
	public class HWPillar
	{
		public double T { get; set; }
		public double A { get; set; }
		public double S { get; set; }
	}
}
