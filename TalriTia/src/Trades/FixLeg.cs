/*
 * Builds and values a leg of fixed-coupon cash flows. GenerateCashFlows gives every schedule
 * period the same coupon and notional and keeps the flows in CashFlowList. Past fixings never read
 * the database or an index: the payoff receives a one-element array. Indexes() returns null rather
 * than the base array, so callers that walk a leg's indexes must allow for that.
 */
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    // Fixed Leg structure with Coupon as double.
    public class FixLeg : Leg, IHasCashFlows
    {
        public double               Coupon        { get; set; }
        public FixCashFlow[]        CashFlowList  { get; set; }

        /// <summary>
        /// Only CashFlowList is serialized; the setter throws InvalidCastException if any element
        /// is not a FixCashFlow.
        /// </summary>
        [XmlIgnore]
        public CashFlow[]           CashFlowTable
        {
            get { return CashFlowList; }
            set { CashFlowList = value.Cast<FixCashFlow>().ToArray<FixCashFlow>(); }
        }

        protected override CashFlow[] SetCashFlows()
        {
            return CashFlowList;
        }

        protected override double HistoricalFixings(int idx, DataBase db, out double[] indexValues)
        {
            FixCashFlow cf = CashFlowList[idx];
            // The database is not consulted; the payoff receives a one-element array because no
            // index is read.
            indexValues = new double[1].Set(0.0);
            return cf.Payoff(indexValues);
        }

        public override object[] StructureDefault()
        {
            return new object[] { Coupon };
        }

        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            // One flow per period with the leg's coupon; the schedule acts on the array before it
            // is stored.
            int               n = schedule.Length();
            FixCashFlow[]     cfList = new FixCashFlow[n];
            for (int i = 0; i < n; ++i)
            {
                FixCashFlow cf = new FixCashFlow
                {
                    Notional = Notional,
                    Type = "Index",
                    Coupon = Coupon
                };
                cfList[i] = cf;
            }
            schedule.ScheduleCashFlows(cfList);
            CashFlowList = cfList;
            return cfList;
        }

        /// <summary>
        /// Returns null where other legs return their index array.
        /// </summary>
        public override Index[] Indexes()
        {
            return null;
        }
    }
}
