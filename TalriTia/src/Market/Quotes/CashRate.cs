/*
 * Cash rate quote that resolves its index scheduler and calendar in Set, then computes a simple
 * forward rate over one term from a projection curve.
 */
namespace TalriTia.Market.Quotes {
    public class CashRate : TermQuote {
        IndexScheduler indexScheduler;
        Calendar calendar;
        public CashRate() { }
        public string SchedulerID { get; set; }

        /// <summary>
        /// Set must run before ForwardValue or any getter, since the scheduler and calendar stay
        /// null until then.
        /// </summary>
        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            indexScheduler = (IndexScheduler)SchedulerFactory.Get(SchedulerID, db, unique);
            calendar = new Calendar(indexScheduler.Calendars.ToList());

        }

        public double ForwardValue(Date fixingDate, YieldCurve projCurve) {
            // The start date is the fixing date shifted by the scheduler's effective shift, and
            // the end date is the start advanced by Term.
            Date startDate = calendar.Advance(fixingDate, indexScheduler.EffShift, indexScheduler.BSD, false);
            Date endDate = calendar.Advance(startDate, Term, indexScheduler.BSD, false);

            double accrualPeriod = indexScheduler.DayCount.YearFraction(startDate, endDate);
            // Simple-interest forward: discount factors 0.99 at start and 0.98 at end with accrual
            // 0.5 give (0.99/0.98 - 1)/0.5 ≈ 0.0204.
            return (projCurve.P(startDate) / projCurve.P(endDate) - 1.0) / accrualPeriod;
        }
        public Calendar GetCalendar() { return calendar; }

        public Period EffShift() { return indexScheduler.EffShift; }
        public BusinessDayConvention BSD() { return indexScheduler.BSD; }
        public DayCounter DayCount() { return indexScheduler.DayCount; }
        public IndexScheduler IndexScheduler() { return indexScheduler; }
    }
}
