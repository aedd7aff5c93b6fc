/*
 * Subtracts a Hull-White convexity adjustment from a futures rate, with start and end converted
 * into year fractions from baseDate.
 */
using System;

namespace TalriTia.ClosedForms
{
	public class FuturesConvexityHullWhite : FuturesConvexity
	{
		private double a;
		private double sigma;

		public FuturesConvexityHullWhite(double a_, double sigma_)
		{
			a = a_;
			sigma = sigma_;
		}

		public override double EquivalentForward(double futures, Date start, Date end, double accrual, Date baseDate, DayCounter dayCounter)
		{
			double t0 = dayCounter.YearFraction(baseDate, start);
			double t1 = dayCounter.YearFraction(baseDate, end);
			double adjustment;

			if (Math.Abs(a) < 1e-4)
			{
				// This is the limit as a tends to 0. Example: sigma = 0.01, t0 = 1 and t1 = 1.25
				// give 0.5 * 0.0001 * 1.25 = 6.25e-5.
				adjustment = 0.5 * sigma * sigma * t0 * t1;
			}
			else
			{
				double B10 = B(t0, t1, a);
				adjustment = 0.25 * B10 / (t1 - t0) * sigma * sigma / a * (B10 * (1.0 - Math.Exp(-2.0 * a * t0)) + 2.0 * a * Math.Pow(B(0, t0, a), 2.0));
			}

			return futures - adjustment;
		}

		/// <summary>
		/// Computes (1 - exp(-a(t2 - t1))) / a, which approaches t2 - t1 as a shrinks.
		/// </summary>
		private double B(double t1, double t2, double a)
		{
			return (1.0 - Math.Exp(-a * (t2 - t1))) / a;
		}
	}
}
