/*
 * Abstract leg schedule generator: subclasses supply a maturity for a term and a schedule between
 * trade and maturity dates. Set builds the holiday calendar from Calendars, which Advance then
 * uses with the BSD convention, so Set must run before Advance.
 */
namespace TalriTia
{
    public abstract class LegScheduler : Scheduler
    {
        //  Attributes
        //      Core attributes
        protected Calendar calendar;
        //  Core methods
        public abstract LegSchedule Schedule(Date tradeDate, Date mtyDate);
        public abstract Date Maturity(Date tradeDate, Period term);
        //  Utility methods
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            calendar = new Calendar(Calendars.ToList());
        }
        public LegSchedule Schedule(Date tradeDate, Period term)
        {
            // The subclass resolves the term to a maturity date before scheduling.
            return Schedule(tradeDate, Maturity(tradeDate, term));
        }
        public Date Advance(Date d, Period shift)
        {
            return calendar.Advance(d, shift, BSD, false);
        }
        //  Variables
        public Period Tenor { get; set; }
        public Period EffShift { get; set; }
        public string Roll { get; set; }
        public BusinessDayConvention BSD { get; set; }
        public DayCounter DayCount { get; set; }
        public Calendars Calendars { get; set; }
    }
}
