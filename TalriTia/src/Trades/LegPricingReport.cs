/*
 * Holds the pricing output for one leg: totals and cash-flow reports, each split into an
 * underlying part and an exotic part. TotalPV groups the dirty, clean and accrued amounts under a
 * name, typed as object so any value can be stored.
 */
namespace TalriTia.Trades
{
    public class LegPricingReport : PricingReport
    {
        public TotalPV              UnderlyingTotals { get; set; }
        public TotalPV              ExoticTotals { get; set; }
        public CashFlowReport[]     UnderlyingCashFlows { get; set; }
        public CashFlowReport[]     ExoticCashFlows { get; set; }

        public LegPricingReport() { }

        /// <summary>
        /// Both totals are named after the leg; the two cash-flow arrays are left null.
        /// </summary>
        public LegPricingReport(string legName, Date pricingDate, Date settlDate)
        {
            PricingDate = pricingDate;
            SettlementDate = settlDate;
            UnderlyingTotals = new TotalPV { Name = legName };
            ExoticTotals = new TotalPV { Name = legName };
        }
    }

    public class TotalPV
    {
        public string Name { get; set; }
        public object Dirty { get; set; }
        public object Clean { get; set; }
        public object Accrued { get; set; }

        /// <summary>
        /// Sets all three amounts in one call; passing only some of them is not possible.
        /// </summary>
        public void SetValues(object d, object c, object a)
        {
            Dirty = d;
            Clean = c;
            Accrued = a;
        }
    }
}
