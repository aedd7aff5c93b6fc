using System.Linq;
namespace TalriTia.Market.Quotes {
    /// <summary>
    /// Futures quote. The contract it refers to depends on the value date, so currentID is
    /// recomputed for each date.
    /// </summary>
    public class Futures : TermQuote {
        string currentID; // time-varying id
        Calendar calendar;
        FuturesScheduler scheduler;

        public Futures() { }
        public string SchedulerID { get; set; }
        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            scheduler = (FuturesScheduler)SchedulerFactory.Get(SchedulerID, db, unique);
            calendar = new Calendar(scheduler.Calendars.ToList());
        }
        //**************************************************************************************************//
        //                                      Quote Market Functions                                        //
        //**************************************************************************************************//
        
        // Determine ID of the quote corresponding to the deliveryDate of future contract on the value day d 
        public string CurrentQuoteID(Date d, DataBase db) {
            // The value date tells us the future date of interest
            Date deliveryDate = calendar.Advance(d + scheduler.EffShift, Term, scheduler.BSD, false);

            // This details the expiry of the futures contract with specified delivery date.
            return db.GetFuturesID(Currency, scheduler.Tenor, deliveryDate);
        }


        public override void SetMarketData(Date d, DataBase db) {
            if (d != dateSet) {
                // currentID is refreshed only when the date changes, which matches the date cache
                // in SetMarketData.
                currentID = CurrentQuoteID(d, db);
                InitializeFromDbValue(db.GetQuote(ID, d));
                dateSet = d.Clone();
            }
        }
        public override double GetMarketValue(Date d, DataBase db) {
            // Unlike SetMarketData, this always recomputes the contract ID and is not cached by
            // date.
            currentID = CurrentQuoteID(d, db);
            return db.GetQuote(currentID, d);
        }

        //**************************************************************************************************//
        //                                         Retrieve Values                                            //
        //**************************************************************************************************//
        
        // Return the ID of the current futures contract
        public string CurrentID() { return currentID; }
        public Calendar GetCalendar() { return calendar; }
        public FuturesScheduler Scheduler() { return scheduler; }
    }
}
