
/*
 * Quote on the spread between two swap rates. Set resolves both IRS schedulers by id and takes
 * each one's cash-rate index. SetMarketData loads the quote's own data and then both indices for
 * the same date, so all three hold values for one day.
 */
namespace TalriTia.Market.Quotes
{
    public class SwapRateSpread : TermQuote
    {
        public string Swap1SchedulerID {get; set;}
        public string Swap2SchedulerID {get; set;}
        private CashRate index1;
        private CashRate index2;
        private IRSScheduler swap1Scheduler;
        private IRSScheduler swap2Scheduler;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            swap1Scheduler = SchedulerFactory.Get(Swap1SchedulerID, db, unique) as IRSScheduler;
            swap2Scheduler = SchedulerFactory.Get(Swap2SchedulerID, db, unique) as IRSScheduler;
            // The as casts above give null for a scheduler that is not an IRSScheduler, and these
            // calls then throw.
            index1 = swap1Scheduler.Index();
            index2 = swap2Scheduler.Index();
        }

        public override void SetMarketData(Date d, DataBase db)
        {
            base.SetMarketData(d, db);
            index1.SetMarketData(d, db);
            index2.SetMarketData(d, db);
        }

        public CashRate Index1()
        {
            return index1;
        }

        public CashRate Index2()
        {
            return index2;
        }

        public IRSScheduler Swap1Scheduler()
        {
            return swap1Scheduler;
        }

        public IRSScheduler Swap2Scheduler()
        {
            return swap2Scheduler;
        }

    }
}
