using System;
using System.Collections.Generic;

namespace TalriTia
{
    /// <summary>
    /// Business days and their rules. A Calendar either holds the rules itself (the subclasses
    /// override isBusinessDay and name) or wraps another calendar that does.
    /// </summary>
    public class Calendar
    {
        private Calendar calendar_;

        protected Calendar() { }

        public Calendar(Calendar impl)
        {
            calendar_ = impl;
        }

        /// <summary>
        /// The calendar of one name code, e.g. "BR" for Brazil. An unknown code throws.
        /// </summary>
        public Calendar(string name)
        {
            calendar_ = FromName(name);
        }

        /// <summary>
        /// The joint calendar of the named calendars: a day is a business day only when it is one
        /// in every calendar of the list.
        /// </summary>
        public Calendar(List<string> names)
        {
            calendar_ = names.Count == 1 ? FromName(names[0]) : new JointCalendar(names.ConvertAll(FromName));
        }

        private static Calendar FromName(string name)
        {
            switch (name)
            {
                case "AU": return new Australia();
                case "BR": return new Brazil();
                default: throw new Exception("Undefined calendar: " + name);
            }
        }

        public virtual string name()
        {
            return calendar_.name();
        }

        public virtual bool isBusinessDay(Date d)
        {
            return calendar_.isBusinessDay(d);
        }

        public Date Adjust(Date d, BusinessDayConvention c)
        {
            return adjust(d, c.Type());
        }

        /// <summary>
        /// Moves a holiday to a business day. The modified conventions go the other way when the
        /// move would leave the month.
        /// </summary>
        public Date adjust(Date d, BusinessDayConvention.BSDType c)
        {
            if (c == BusinessDayConvention.BSDType.Unadjusted)
                return d;

            Date d1 = d;
            if (c == BusinessDayConvention.BSDType.Following || c == BusinessDayConvention.BSDType.ModifiedFollowing)
            {
                while (!isBusinessDay(d1))
                    d1 = d1 + 1;
                if (c == BusinessDayConvention.BSDType.ModifiedFollowing && d1.Month != d.Month)
                    return adjust(d, BusinessDayConvention.BSDType.Preceding);
            }
            else
            {
                while (!isBusinessDay(d1))
                    d1 = d1 - 1;
                if (c == BusinessDayConvention.BSDType.ModifiedPreceding && d1.Month != d.Month)
                    return adjust(d, BusinessDayConvention.BSDType.Following);
            }
            return d1;
        }

        /// <summary>
        /// Days count business days and give a business day whatever the convention; weeks, months
        /// and years are added to the date, which is then adjusted. A zero period only adjusts.
        /// With endOfMonth, a date on the last business day of its month goes to the last business
        /// day of the target month.
        /// </summary>
        public Date Advance(Date d, Period p, BusinessDayConvention c, bool endOfMonth = false)
        {
            int n = p.length();
            if (n == 0)
                return Adjust(d, c);

            if (p.units() == TimeUnit.Days)
            {
                Date d1 = d;
                int step = n > 0 ? 1 : -1;
                for (int i = 0; i != n; i += step)
                {
                    d1 = d1 + step;
                    while (!isBusinessDay(d1))
                        d1 = d1 + step;
                }
                return d1;
            }

            Date d2 = d + p;
            if (endOfMonth && p.units() != TimeUnit.Weeks && isEndOfMonth(d))
                return adjust(Date.endOfMonth(d2), BusinessDayConvention.BSDType.Preceding);
            return Adjust(d2, c);
        }

        private bool isEndOfMonth(Date d)
        {
            return d.Month != adjust(d + 1, BusinessDayConvention.BSDType.Following).Month;
        }

        /// <summary>
        /// Saturday and Sunday are the weekend; Easter follows the Gregorian computus.
        /// </summary>
        public abstract class WesternImpl : Calendar
        {
            protected bool isWeekend(DayOfWeek w)
            {
                return w == DayOfWeek.Saturday || w == DayOfWeek.Sunday;
            }

            /// <summary>
            /// The day of the year of Easter Monday.
            /// </summary>
            protected int easterMonday(int y)
            {
                int a = y % 19, b = y / 100, c = y % 100;
                int d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
                int h = (19 * a + b - d - g + 15) % 30;
                int i = c / 4, k = c % 4;
                int l = (32 + 2 * e + 2 * i - h - k) % 7;
                int m = (a + 11 * h + 22 * l) / 451;
                int month = (h + l - 7 * m + 114) / 31;
                int day = (h + l - 7 * m + 114) % 31 + 1;
                return new DateTime(y, month, day).DayOfYear + 1;
            }
        }

        private sealed class JointCalendar : Calendar
        {
            private readonly List<Calendar> calendars;

            public JointCalendar(List<Calendar> calendars_)
            {
                calendars = calendars_;
            }

            public override string name()
            {
                return "JoinHolidays(" + string.Join(", ", calendars.ConvertAll(c => c.name())) + ")";
            }

            public override bool isBusinessDay(Date d)
            {
                return calendars.TrueForAll(c => c.isBusinessDay(d));
            }
        }
    }

    /// <summary>
    /// Every day is a business day.
    /// </summary>
    public class NullCalendar : Calendar
    {
        public override string name() { return "Null"; }
        public override bool isBusinessDay(Date d) { return true; }
    }

    /// <summary>
    /// Only Saturdays and Sundays are holidays.
    /// </summary>
    public class WeekendsOnly : Calendar.WesternImpl
    {
        public override string name() { return "Weekends only"; }
        public override bool isBusinessDay(Date d) { return !isWeekend(d.DayOfWeek); }
    }

    /// <summary>
    /// Brazilian settlement calendar ("BR"), whose business days Business252 counts.
    /// </summary>
    public class Brazil : Calendar.WesternImpl
    {
        public override string name() { return "Brazil"; }

        public override bool isBusinessDay(Date date)
        {
            var w = date.DayOfWeek;
            var d = date.Day;
            var dd = date.DayOfYear;
            var m = date.Month;
            var y = date.Year;
            var em = easterMonday(y);
            if (isWeekend(w)
                // New Year's Day
                || (d == 1 && m == (int)Month.January)
                // Tiradentes Day
                || (d == 21 && m == (int)Month.April)
                // Labour Day
                || (d == 1 && m == (int)Month.May)
                // Independence Day
                || (d == 7 && m == (int)Month.September)
                // Nossa Sra. Aparecida Day
                || (d == 12 && m == (int)Month.October)
                // All Souls Day
                || (d == 2 && m == (int)Month.November)
                // Republic Day
                || (d == 15 && m == (int)Month.November)
                // Black Consciousness Day, national since 2024
                || (d == 20 && m == (int)Month.November && y >= 2024)
                // Christmas
                || (d == 25 && m == (int)Month.December)
                // Carnival Monday and Tuesday, Good Friday, Corpus Christi
                || dd == em - 49 || dd == em - 48 || dd == em - 3 || dd == em + 59)
                return false;
            return true;
        }
    }

    /// <summary>
    /// A list of calendar codes, such as "BR"; a calendar built from it is their joint calendar.
    /// </summary>
    public class Calendars : List<string>
    {
        public List<string> ToList()
        {
            return new List<string>(this);
        }
    }
}
