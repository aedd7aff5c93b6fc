/*
 * Builds and values a leg of cap or floor cash flows that share one strike and option type.
 * GenerateCashFlows creates one flow per schedule period and stores them in CashFlowList, which
 * Leg later reads back through SetCashFlows. HistoricalFixings values a flow whose fixing date has
 * passed by reading each of the leg's indexes on that date and applying the flow's payoff.
 */
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    public class CapFloorLeg : Leg, IHasCashFlows
    {
        public double                 Strike        { get; set; }
        public string                 OptionType    { get; set; }
        public CapFloorCashFlow[]     CashFlowList  { get; set; }

        /// <summary>
        /// Only CashFlowList is serialized; this property shows it as base CashFlow[], and its
        /// setter throws InvalidCastException if any element is not a CapFloorCashFlow.
        /// </summary>
        [XmlIgnore]
        public CashFlow[]           CashFlowTable
        {
            get { return CashFlowList; }
            set { CashFlowList = value.Cast<CapFloorCashFlow>().ToArray<CapFloorCashFlow>(); }
        }

        protected override CashFlow[] SetCashFlows()
        {
            return CashFlowList;
        }

        protected override double HistoricalFixings(int idx, DataBase db, out double[] indexValues)
        {
            CashFlow cf = CashFlowList[idx];
            indexValues = new double[nIndexes];
            // indexValues[i] comes from indexes[i], so the values follow the order of IndexIDs.
            for (int i = 0; i < nIndexes; ++i)
            {
                indexValues[i] = indexes[i].HistoricalValue(cf.Fixing, db);
            }
            return cf.Payoff(indexValues);
        }

        public override object[] StructureDefault()
        {
            return new object[] { Strike, OptionType };
        }

        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            // Every flow gets the same notional, strike and option type. The schedule then acts on
            // the whole array before it is stored, so later SetCashFlows calls return these same
            // objects.
            int                 n = schedule.Length();
            CapFloorCashFlow[]  cfList = new CapFloorCashFlow[n];
            for (int i = 0; i < n; ++i)
            {
                CapFloorCashFlow cf = new CapFloorCashFlow
                {
                    Notional = Notional,
                    Type = "Index",
                    Strike = Strike,
                    OptionType = OptionType
                };
                cfList[i] = cf;
            }
            schedule.ScheduleCashFlows(cfList);
            CashFlowList = cfList;
            return cfList;
        }
    }
}
