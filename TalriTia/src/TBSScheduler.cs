/*
 * Float-float basis swap scheduler: leg 1 is the reference leg and leg 2 the adjusted leg, and
 * each has its own floating index and index scheduler, loaded in Set. The accessors return those
 * indices and each leg's tenor and schedule arrays, so Set must run first.
 */
namespace TalriTia
{
    using Market;
    using Market.Quotes;

    public class TBSScheduler : SwapScheduler
    {
        //  Attributes
        //      Core attributes
        private CashRate refIndex;
        private CashRate adjIndex;
        private IndexScheduler refIndexGenerator;
        private IndexScheduler adjIndexGenerator;
        //  Core methods
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // Both ids must name CashRate quotes; the casts fail for other quote types.
            refIndex = (CashRate)QuoteFactory.Get(RefIndexID, db, unique);
            adjIndex = (CashRate)QuoteFactory.Get(AdjIndexID, db, unique);

            refIndexGenerator = refIndex.IndexScheduler();
            adjIndexGenerator = adjIndex.IndexScheduler();
        }
        /// <summary>
        /// Leg 1 is the reference leg here, and leg 2 the adjusted leg below.
        /// </summary>
        public void ReferenceLegSchedule(
            Date tradeDate,
            Period term,
            out Date[] start,
            out Date[] end,
            out Date[] pay,
            out double[] acc)
        {
            Schedule(1, tradeDate, term, out start, out end, out pay, out acc);
        }
        public void AdjustedLegSchedule(
            Date tradeDate,
            Period term,
            out Date[] start,
            out Date[] end,
            out Date[] pay,
            out double[] acc)
        {
            Schedule(2, tradeDate, term, out start, out end, out pay, out acc);
   }
        //  Inquiry methods
        public Period ReferenceTenor()
        {
            return Leg1Generator().Tenor;
        }
        public Period AdjustedTenor()
        {
            return Leg2Generator().Tenor;
        }
        public CashRate AdjustedIndex()
        {
            return adjIndex;
        }
        public CashRate ReferenceIndex()
        {
            return refIndex;
        }
        //  Variables
        public string RefIndexID { get; set; }
        public string AdjIndexID { get; set; }
    }
}
