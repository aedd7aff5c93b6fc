/*
 * Float-float swap quote whose Set resolves a TBS scheduler, takes its reference and adjusted cash
 * rate indices, and copies BasisAddedToRef into a field.
 */
namespace TalriTia.Market.Quotes {
    //Tenor and Cross Currency Basis Swaps
    public class SwapFloatFloat : TermQuote {
        public SwapFloatFloat() { }

        public string SchedulerID { get; set; }
        public bool BasisAddedToRef { get; set; }

        CashRate indexRef;
        CashRate indexAdj;
        bool basisAddedToRef;
        TBSScheduler scheduler;

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            // The field keeps the value at Set time; later changes to BasisAddedToRef are not seen
            // by BasisAddedToReferenceLeg.
            basisAddedToRef = BasisAddedToRef;
            scheduler = (TBSScheduler)SchedulerFactory.Get(SchedulerID, db, unique);
            indexRef = scheduler.ReferenceIndex();
            indexAdj = scheduler.AdjustedIndex();
        }
        public override void SetMarketData(Date d, DataBase db) {
            base.SetMarketData(d, db);
            // Set must run first, or both index fields are null here.
            indexRef.SetMarketData(d, db);
            indexAdj.SetMarketData(d, db);
        }
        public bool BasisAddedToReferenceLeg() { return basisAddedToRef; }
        public CashRate IndexRef() { return indexRef; }
        public CashRate IndexAdj() { return indexAdj; }
        public TBSScheduler Scheduler(){ return scheduler; }
    }
}
