/*
 * Fixed-float swap quote that takes its IRS scheduler and cash rate index in Set, and loads market
 * data for both itself and that index on each SetMarketData call.
 */
using System;
namespace TalriTia.Market.Quotes {
    public class SwapFixFloat : TermQuote {
        public SwapFixFloat() { }
        public string SchedulerID { get; set; }

        CashRate index;
        IRSScheduler scheduler;

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            scheduler = (IRSScheduler)SchedulerFactory.Get(SchedulerID, db, unique);
            index = scheduler.Index();
        }
        public override void SetMarketData(Date d, DataBase db) {
            base.SetMarketData(d, db);
            // The index skips its reload if it is already set for d.
            index.SetMarketData(d, db);
        }
        public CashRate Index() { return index; }
        public IRSScheduler Scheduler() { return scheduler; }
    }
}
