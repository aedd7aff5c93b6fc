
/*
 * Credit quotes resolve their scheduler by id during Set and use it to turn the inherited Term
 * into a maturity date.
 */
namespace TalriTia.Market.Quotes
{
    public abstract class CreditQuote : TermQuote
    {
        public string SchedulerID {get; set;}
        public double RecoveryRate {get; set;}
        private IMMLegScheduler scheduler;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // The as cast leaves scheduler null when the id resolves to a scheduler that is not an
            // IMMLegScheduler, and Maturity then throws.
            scheduler = SchedulerFactory.Get(SchedulerID, db, unique) as IMMLegScheduler;
        }

        public Date Maturity(Date date)
        {
            return scheduler.Maturity(date, Term);
        }

        public IMMLegScheduler Scheduler()
        {
            return scheduler;
        }

    }
}
