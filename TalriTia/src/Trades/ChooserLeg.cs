/*
 * Builds and values a leg of chooser cash flows, each copying the leg's min/max selector, two
 * gearing and margin pairs, and its floor and cap settings. GenerateCashFlows creates one flow per
 * schedule period and stores them in CashFlowList, which Leg reads back through SetCashFlows.
 * HistoricalFixings values a flow whose fixing date has passed by reading every index on that
 * flow's fixing date and applying the flow's payoff. Floor and Cap are strings here and are passed
 * through unchanged.
 */
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    public class ChooserLeg : Leg, IHasCashFlows
    {
        public string               MinMax        { get; set; }
        public double               Gearing1      { get; set; }
        public double               Margin1       { get; set; }
        public double               Gearing2      { get; set; }
        public double               Margin2       { get; set; }
        public string               Floor         { get; set; }
        public string               Cap           { get; set; }
        public ChooserCashFlow[]    CashFlowList  { get; set; }

        /// <summary>
        /// Only CashFlowList is serialized; the setter throws InvalidCastException if any element
        /// is not a ChooserCashFlow.
        /// </summary>
        [XmlIgnore]
        public CashFlow[]           CashFlowTable
        {
            get { return CashFlowList; }
            set { CashFlowList = value.Cast<ChooserCashFlow>().ToArray<ChooserCashFlow>(); }
        }

        protected override CashFlow[] SetCashFlows()
        {
            return CashFlowList;
        }

        protected override double HistoricalFixings(int idx, DataBase db, out double[] indexValues)
        {
            CashFlow cf = CashFlowList[idx];
            indexValues = new double[nIndexes];
            // indexValues[i] is read from indexes[i], so the array follows the order of IndexIDs.
            for (int i = 0; i < nIndexes; ++i)
            {
                indexValues[i] = indexes[i].HistoricalValue(cf.Fixing, db);
            }
            return cf.Payoff(indexValues);
        }

        public override object[] StructureDefault()
        {
            // The returned values follow the field order of this leg: selector, the first gearing
            // and margin, the second gearing and margin, then floor and cap.
            return new object[] { MinMax, Gearing1, Margin1, Gearing2, Margin2, Floor, Cap };
        }

        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            // Every period gets a flow with identical terms copied from the leg. The schedule acts
            // on the array before it is stored, so CashFlowList and the returned array are the
            // same objects.
            int                     n = schedule.Length();
            ChooserCashFlow[]       cfList = new ChooserCashFlow[n];
            for (int i = 0; i < n; ++i)
            {
                ChooserCashFlow cf = new ChooserCashFlow
                {
                    Notional = Notional,
                    Type = "Index",
                    MinMax = MinMax,
                    Gearing1 = Gearing1,
                    Margin1 = Margin1,
                    Gearing2 = Gearing2,
                    Margin2 = Margin2,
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
