/*
 * Builds and values a funding leg whose cash flows each carry the leg's spread. GenerateCashFlows
 * makes one flow per schedule period and keeps them in CashFlowList, which Leg reads through
 * SetCashFlows. HistoricalFixings reads each index on a past flow's fixing date and applies that
 * flow's payoff to those values.
 */
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    public class FundingLeg : Leg, IHasCashFlows
    {
        public double                   Spread        { get; set; }
        public SpreadCashFlow[]         CashFlowList  { get; set; }

        /// <summary>
        /// Only CashFlowList is serialized; the setter throws InvalidCastException if any element
        /// is not a SpreadCashFlow.
        /// </summary>
        [XmlIgnore]
        public CashFlow[]           CashFlowTable
        {
            get { return CashFlowList; }
            set { CashFlowList = value.Cast<SpreadCashFlow>().ToArray<SpreadCashFlow>(); }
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
            return new object[] { Spread };
        }

        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            // Every period gets the same notional and spread. The schedule acts on the array
            // before it is stored and returned.
            int               n = schedule.Length();
            SpreadCashFlow[]     cfList = new SpreadCashFlow[n];
            for (int i = 0; i < n; ++i)
            {
                SpreadCashFlow cf = new SpreadCashFlow
                {
                    Notional = Notional,
                    Type = "Index",
                    Spread = Spread
                };
                cfList[i] = cf;
            }
            schedule.ScheduleCashFlows(cfList);
            CashFlowList = cfList;
            return cfList;
        }
    }
}
