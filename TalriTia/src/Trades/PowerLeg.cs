/*
 * Describes a leg of PowerCashFlow flows sharing Gearing, Strike, Floor and Cap. GenerateCashFlows
 * copies them onto one flow per schedule period. HistoricalFixings reads each index at a flow's
 * fixing date and passes the values to that flow's Payoff.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    public class PowerLeg : Leg, IHasCashFlows
    {
        public double Gearing { get; set; }

        public double Strike { get; set; }

        public string Floor { get; set; }

        public string Cap { get; set; }

        public PowerCashFlow[] CashFlowList { get; set; }

        [XmlIgnore]
        public CashFlow[] CashFlowTable
        {
            get { return CashFlowList; }
            // Throws InvalidCastException if any element is not a PowerCashFlow.
            set { CashFlowList = value.Cast<PowerCashFlow>().ToArray(); }
        }
     
        protected override CashFlow[] SetCashFlows()
        {
            return CashFlowList;
        }

        protected override double HistoricalFixings(int idx, DataBase db, out double[] indexValues)
        {
            CashFlow cashFlow = CashFlowList[idx];
            // One slot per index, in the order of indexes; idx must be a valid position in
            // CashFlowList.
            indexValues = new double[nIndexes];
                
            for (int iIndex = 0; iIndex < nIndexes; iIndex++)
            {
                indexValues[iIndex] = indexes[iIndex].HistoricalValue(cashFlow.Fixing, db);
            }

            return cashFlow.Payoff(indexValues);
        }

        public override object[] StructureDefault()
        {
            return new object[] { Gearing, Strike, Floor, Cap };
        }

        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            int nFlows = schedule.Length();
            PowerCashFlow[] cashFlows = new PowerCashFlow[nFlows];

            for (int iFlow = 0; iFlow < nFlows; iFlow++)
            {
                PowerCashFlow cashFlow = new PowerCashFlow();
                cashFlow.Notional = Notional;
                cashFlow.Type = "Index";
                cashFlow.Gearing = Gearing;
                cashFlow.Strike = Strike;
                cashFlow.Floor = Floor;
                cashFlow.Cap = Cap;
                cashFlows[iFlow] = cashFlow;
            }
            // The schedule sets each flow's dates; keeping the array in CashFlowList lets
            // SetCashFlows and CashFlowTable return it.
            schedule.ScheduleCashFlows(cashFlows);
            CashFlowList = cashFlows;

            return cashFlows;
        }
    }
}
