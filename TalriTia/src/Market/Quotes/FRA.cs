/*
 * FRA quote that resolves its FRA scheduler by SchedulerID in Set and builds one calendar from the
 * scheduler's calendars.
 */
namespace TalriTia.Market.Quotes {
    public class FRA : TermQuote {
        FRAScheduler scheduler;

        Calendar calendar;
        public FRA() { }
        public string SchedulerID { get; set; }

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            // The cast throws if the scheduler stored under SchedulerID is of another type.
            scheduler = (FRAScheduler)SchedulerFactory.Get(SchedulerID, db, unique);
            calendar = new Calendar(scheduler.Calendars.ToList());
        }
        public Calendar GetCalendar() { return calendar; }
        public FRAScheduler Scheduler(){ return scheduler; }
    }
}
