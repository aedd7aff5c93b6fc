/*
 * Builds and values a leg of digital cash flows that carry a strike, a small and a big coupon, and
 * floor and cap settings. GenerateCashFlows makes one flow per schedule period and keeps them in
 * CashFlowList for Leg to read through SetCashFlows. HistoricalFixings reads each index on a past
 * flow's fixing date and passes the values to that flow's payoff.
 */
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    public class DigitalLeg : Leg, IHasCashFlows
    {
        public double                   Strike        { get; set; }
        public double                   SmallCoupon   { get; set; }
        public double                   BigCoupon     { get; set; }
        public string                   Floor         { get; set; }
        public string                   Cap           { get; set; }
        public DigitalCashFlow[]        CashFlowList  { get; set; }

        /// <summary>
        /// Only CashFlowList is serialized; the setter throws InvalidCastException if any element
        /// is not a DigitalCashFlow.
        /// </summary>
        [XmlIgnore]
        public CashFlow[]           CashFlowTable
        {
            get { return CashFlowList; }
            set { CashFlowList = value.Cast<DigitalCashFlow>().ToArray<DigitalCashFlow>(); }
        }

        protected override CashFlow[] SetCashFlows()
        {
            return CashFlowList;
        }

        protected override double HistoricalFixings(int idx, DataBase db, out double[] indexValues)
        {
            CashFlow cf = CashFlowList[idx];
            indexValues = new double[nIndexes];
            // The array position matches IndexIDs, because indexValues[i] is read from indexes[i].
            for (int i = 0; i < nIndexes; ++i)
            {
                indexValues[i] = indexes[i].HistoricalValue(cf.Fixing, db);
            }
            return cf.Payoff(indexValues);
        }

        public override object[] StructureDefault()
        {
            // Values come back in this order: strike, small coupon, big coupon, floor, cap.
            return new object[] { Strike, SmallCoupon, BigCoupon, Floor, Cap };
        }

        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            // All flows share the leg's terms. The schedule acts on the array before it is stored,
            // and the same array is returned.
            int                 n = schedule.Length();
            DigitalCashFlow[]   cfList = new DigitalCashFlow[n];
            for (int i = 0; i < n; ++i)
            {
                DigitalCashFlow cf = new DigitalCashFlow
                {
                    Notional = Notional,
                    Type = "Index",
                    Strike = Strike,
                    SmallCoupon = SmallCoupon,
                    BigCoupon = BigCoupon,
                    Floor = Floor,
                    Cap = Cap
                };
                cfList[i] = cf;
            }
            schedule.ScheduleCashFlows(cfList);
            CashFlowList = cfList;
            return cfList;
        }
    }
}
