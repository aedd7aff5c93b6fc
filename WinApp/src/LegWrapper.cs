/*
 * Wraps a Leg, exposing its cash flows through IHasCashFlows; reading or writing CashFlowList on a
 * leg lacking that interface throws.
 */
using System.Windows;

using TalriTia.Trades;

namespace WinApp
{
    class LegWrapper
    {
        public LegWrapper(Leg leg) => Model = leg;

        public Leg Model { get; set; }
        public CashFlow[] CashFlowList
        {
            get => ((IHasCashFlows)Model).CashFlowTable;
            set => ((IHasCashFlows)Model).CashFlowTable = value;
        }
    }
}
