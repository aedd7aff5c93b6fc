/*
 * Builds date schedules for rate fixings and swap legs on a business-day calendar. IndexScheduler
 * maps each given fixing date to one accrual period: it shifts the fixing by EffShift, runs one
 * Tenor from there, rolls both steps by BSD and measures the period with DayCount. The two leg
 * schedulers take a trade date and a maturity and return start, end, pay, fixing and accrual
 * arrays of one length per period. IMMLegScheduler lays its periods on IMM-style dates and
 * business-day adjusts them afterwards, while StandardLegScheduler adjusts while generating.
 * IndexScheduler.Set must run before Schedule, since it builds the calendar that Schedule uses.
 */
using System;

namespace TalriTia
{
    public class IndexScheduler : Scheduler
    {
        /// <summary>
        /// Built by Set from Calendars and null until then, so Schedule fails if it is called
        /// before Set.
        /// </summary>
        Calendar calendar;
        public Period EffShift { get; set; }
        public BusinessDayConvention BSD { get; set; }
        public DayCounter DayCount { get; set; }
        public Calendars Calendars { get; set; }

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            calendar = new Calendar(Calendars.ToList());
        }

        public IndexSchedule Schedule(Date[] fixings, Period Tenor)
        {
            // An empty fixings array gives a schedule whose arrays are all empty.
            int n = fixings.Length;
            IndexSchedule schedule = new IndexSchedule();
            Date[] start = new Date[n], end = new Date[n];
            double[] accruals = new double[n];

            for (int i = 0; i < n; ++i)
            {
                start[i] = calendar.Advance(fixings[i], EffShift, BSD, false);
                // The end is advanced from the adjusted start, not from the fixing, so EffShift
                // and Tenor are rolled separately rather than added first.
                end[i] = calendar.Advance(start[i], Tenor, BSD, false);
                accruals[i] = DayCount.YearFraction(start[i], end[i]);
            }
            schedule.Fixing = fixings.Copy();
            schedule.AccrualStart = start;
            schedule.AccrualEnd = end;
            schedule.Accrual = accruals;

            return schedule;
        }
    }
    public class IndexSchedule
    {
        public Date[] Fixing { get; set; }
        public Date[] AccrualStart { get; set; }
        public Date[] AccrualEnd { get; set; }
        public double[] Accrual { get; set; }
    }
 
    public class IMMLegScheduler : LegScheduler
    {
        public int IMMDayOfMonth { get; set; }

        // If set, the last accrual period runs up to and including the maturity date
        public bool AccruedOnMaturity { get; set; }
        public string Mode { get; set; }
        
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // Schedule and Maturity read Tenor.length() as a month count for IMMDate, so a tenor
            // such as 1Y or 3W is refused here rather than misread there.
            if (Tenor.units() != TimeUnit.Months)
                throw new Exception("IMM scheduler only defined for month periods");
        }

        public override LegSchedule Schedule(Date tradeDate, Date maturity)
        {
            // Effective Date
            Date effDate = calendar.Advance(tradeDate, EffShift, BSD, false);
            int months = Tenor.length();

            // The first period starts on an IMM-style date derived from the effective date, not on
            // the effective date itself.
            Date schFirst = effDate.IMMDate(IMMDayOfMonth, months, false);
            Calendar nullCal = new NullCalendar();
            BusinessDayConvention nullBDC = new BusinessDayConvention("Unadjusted");
            Date[] start, end;
            // Dates are generated on a null calendar with no adjustment, so the raw boundaries
            // stay on the IMM grid before any business-day rolling.
            ScheduleCalculator.AccrualSchedule(schFirst, maturity, Tenor, Roll, nullCal, nullBDC,
                out start, out end);
            int n = start.Length;
            for (int i = 0; i < n; ++i)
            {
                start[i] = calendar.Adjust(start[i], BSD);
                // The final end is left as generated, so the last accrual runs to the unadjusted
                // date; only its payment date is rolled below.
                if (i != (n - 1))
                    end[i] = calendar.Adjust(end[i], BSD);
            }
            double[] accruals = ScheduleCalculator.Accruals(start, end, DayCount);
            if (AccruedOnMaturity)
                accruals[n - 1] = DayCount.YearFraction(start[n - 1], end[n - 1] + 1);
            Date[] pay = end.Copy();
            // Pay starts as the ends, so every earlier pay date equals its already adjusted
            // accrual end; only the last one needs rolling here.
            pay[n - 1] = calendar.Adjust(end[n - 1], BSD);
            return new LegSchedule {
                Fixing = start.Copy(), AccrualStart = start, AccrualEnd = end, Pay = pay, Accrual = accruals
            };
        }
        public override Date Maturity(Date tradeDate, Period term)
        {
            Date effDate = calendar.Advance(tradeDate, EffShift, BSD, false);
            Date matDate = calendar.Advance(effDate, term, BSD, false);
            int months = Tenor.length();
            // The term is counted from the effective date, not from the trade date, and the result
            // then goes through IMMDate with the Tenor's month count.
            return matDate.IMMDate(IMMDayOfMonth, months, true);
        }
    }
 
    public class StandardLegScheduler : LegScheduler
    {
        public Period PayDelay { get; set; }
        public Period FixingTerm { get; set; }
        public PaymentConvention PaymentConvention { get; set; }

        public override LegSchedule Schedule(Date tradeDate, Date mtyDate)
        {
            Date firstDate = calendar.Advance(tradeDate, EffShift, BSD, false);
            Date [] start, end;
            // Unlike the IMM scheduler, the dates are rolled by calendar and BSD while the
            // schedule is being generated.
            ScheduleCalculator.AccrualSchedule(firstDate, mtyDate, Tenor, Roll, calendar, BSD,
                out start, out end);
            // Each payment falls PayDelay after its accrual end and is paid in arrears.
            Date[] pay = ScheduleCalculator.PaymentSchedule(start, end, PayDelay, calendar, BSD, PaymentType.Arrear);
            double[] accruals = ScheduleCalculator.Accruals(start, end, DayCount);
            return new LegSchedule
            {
                Fixing = ScheduleCalculator.FixingSchedule(start, FixingTerm, calendar, BSD), 
                AccrualStart = start, AccrualEnd = end, 
                Pay = pay, Accrual = accruals
            };
        }

        public override Date Maturity(Date tradeDate, Period term)
        {
            Date effDate = calendar.Advance(tradeDate, EffShift, BSD, false);
            BusinessDayConvention nullBDC = new BusinessDayConvention("Unadjusted");
            // Only the effective date is rolled by BSD; the term is added unadjusted, so the
            // maturity can fall on a non-business day.
            return calendar.Advance(effDate, term, nullBDC, false);
        }
    }
}
