/*
 * Abstract conversion of a futures rate into an equivalent forward rate over a start-to-end
 * period.
 */
namespace TalriTia.ClosedForms
{
	public abstract class FuturesConvexity
	{
		public abstract double EquivalentForward(double futures, Date start, Date end, double accrual, Date baseDate, DayCounter dayCounter);
	}
}
