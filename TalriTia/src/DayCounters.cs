using System;

namespace TalriTia
{
    /// <summary>
    /// Actual days over 360.
    /// </summary>
    public class Actual360 : DayCounter
    {
        public override string name() { return "Actual/360"; }

        public override int dayCount(Date d1, Date d2) { return d2 - d1; }

        protected override double yearFraction(Date d1, Date d2, Date refPeriodStart, Date refPeriodEnd)
        {
            return dayCount(d1, d2) / 360.0;
        }
    }

    /// <summary>
    /// Actual days over 365, leap year or not.
    /// </summary>
    public class Actual365Fixed : DayCounter
    {
        public override string name() { return "Actual/365 (Fixed)"; }

        public override int dayCount(Date d1, Date d2) { return d2 - d1; }

        protected override double yearFraction(Date d1, Date d2, Date refPeriodStart, Date refPeriodEnd)
        {
            return dayCount(d1, d2) / 365.0;
        }
    }

    /// <summary>
    /// Actual/Actual (ISDA): the days falling in each calendar year are divided by that year's
    /// length, 365 or 366.
    /// </summary>
    public class ActualActual : DayCounter
    {
        public enum Convention { ISDA };

        public ActualActual(Convention c) { }

        public override string name() { return "Actual/Actual (ISDA)"; }

        public override int dayCount(Date d1, Date d2) { return d2 - d1; }

        protected override double yearFraction(Date d1, Date d2, Date refPeriodStart, Date refPeriodEnd)
        {
            if (d1 == d2)
                return 0.0;
            if (d1 > d2)
                return -yearFraction(d2, d1, refPeriodStart, refPeriodEnd);

            int y1 = d1.Year, y2 = d2.Year;
            double dib1 = DateTime.IsLeapYear(y1) ? 366.0 : 365.0;
            double dib2 = DateTime.IsLeapYear(y2) ? 366.0 : 365.0;
            return y2 - y1 - 1
                + (new Date(new DateTime(y1 + 1, 1, 1)) - d1) / dib1
                + (d2 - new Date(new DateTime(y2, 1, 1))) / dib2;
        }
    }

    /// <summary>
    /// 30/360. Bond basis: a 31st start counts as the 30th, and a 31st end also does when the start
    /// is the 30th or 31st. Eurobond basis: every 31st counts as the 30th.
    /// </summary>
    public class Thirty360 : DayCounter
    {
        public enum Thirty360Convention { BondBasis, EurobondBasis };

        private readonly Thirty360Convention convention;

        public Thirty360(Thirty360Convention c)
        {
            convention = c;
        }

        public override string name()
        {
            return convention == Thirty360Convention.BondBasis ? "30/360 (Bond Basis)" : "30E/360 (Eurobond Basis)";
        }

        public override int dayCount(Date d1, Date d2)
        {
            int dd1 = Math.Min(d1.Day, 30), dd2 = d2.Day;
            if (convention == Thirty360Convention.EurobondBasis || dd1 == 30)
                dd2 = Math.Min(dd2, 30);
            return 360 * (d2.Year - d1.Year) + 30 * (d2.Month - d1.Month) + dd2 - dd1;
        }

        protected override double yearFraction(Date d1, Date d2, Date refPeriodStart, Date refPeriodEnd)
        {
            return dayCount(d1, d2) / 360.0;
        }
    }

    /// <summary>
    /// Business days on the calendar over 252, counting the start date and not the end date.
    /// </summary>
    public class Business252 : DayCounter
    {
        private readonly Calendar calendar;

        public Business252(Calendar c)
        {
            calendar = c;
        }

        public override string name() { return "Business/252(" + calendar.name() + ")"; }

        public override int dayCount(Date d1, Date d2)
        {
            if (d1 > d2)
                return -dayCount(d2, d1);
            int n = 0;
            for (Date d = d1; d < d2; d = d + 1)
                if (calendar.isBusinessDay(d))
                    n++;
            return n;
        }

        protected override double yearFraction(Date d1, Date d2, Date refPeriodStart, Date refPeriodEnd)
        {
            return dayCount(d1, d2) / 252.0;
        }
    }

    /// <summary>
    /// The day counter models use for their times when none is given: actual days over 365.25,
    /// DayCounter's "Act/365.25", the same year the convertible notice and grace periods use.
    /// </summary>
    public class ModelDayCounter : DayCounter
    {
        public ModelDayCounter() : base("Act/365.25") { }
    }
}
