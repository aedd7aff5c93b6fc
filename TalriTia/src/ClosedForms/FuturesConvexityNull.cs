/*
 * Convexity model with zero adjustment: the equivalent forward is the futures rate itself.
 */
namespace TalriTia.ClosedForms
{
	public class FuturesConvexityNull : FuturesConvexity
	{
		public override double EquivalentForward(double futures, Date start, Date end, double accrual, Date baseDate, DayCounter dayCounter)
		{
			return futures;
		}
	}
}
