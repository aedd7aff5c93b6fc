/*
 * Describes a leg of PRDCCashFlow flows that share the parameters S0, Cf, Cd, Floor and Cap.
 * GenerateCashFlows copies these onto one flow per schedule period. HistoricalFixings reads every
 * index at a flow's fixing date and lets that flow compute its payoff.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    public class PRDCLeg : Leg, IHasCashFlows
    {
        public double S0 { get; set; }

        public double Cf { get; set; }

        public double Cd { get; set; }

        public string Floor { get; set; }

        public string Cap { get; set; }

        public PRDCCashFlow[] CashFlowList { get; set; }

        [XmlIgnore]
        public CashFlow[] CashFlowTable
        {
            get { return CashFlowList; }
            // Throws InvalidCastException if any element is not a PRDCCashFlow.
            set { CashFlowList = value.Cast<PRDCCashFlow>().ToArray(); }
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
            return new object[] { S0, Cf, Cd, Floor, Cap };
        }

        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            int nFlows = schedule.Length();
            PRDCCashFlow[] cashFlows = new PRDCCashFlow[nFlows];

            for (int iFlow = 0; iFlow < nFlows; iFlow++)
            {
                PRDCCashFlow cashFlow = new PRDCCashFlow();
                cashFlow.Notional = Notional;
                cashFlow.Type = "Index";
                cashFlow.S0 = S0;
                cashFlow.Cf = Cf;
                cashFlow.Cd = Cd;
                cashFlow.Floor = Floor;
                cashFlow.Cap = Cap;
                cashFlows[iFlow] = cashFlow;
            }
            // The schedule sets each flow's dates; storing the array in CashFlowList lets
            // SetCashFlows and CashFlowTable return the same flows.
            schedule.ScheduleCashFlows(cashFlows);
            CashFlowList = cashFlows;


            return cashFlows;
        }
    }
}
