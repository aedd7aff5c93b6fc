using System.Windows.Controls;
using TalriTia.Trades;

namespace WinApp.Views
{
    /// <summary>
    /// The cash-flow grid of a leg view. Schedule hands it the leg's newly generated flows.
    /// </summary>
    public interface ISpecificLegView
    {
        void RefreshSchedule(CashFlow[] cfs);
    }

    /// <summary>
    /// Editor of one leg of a trade: the fields every leg has, the type-specific fields (defView)
    /// and the cash-flow grid (gridView), both picked by LegFactory.
    /// </summary>
    public partial class LegView : UserControl
    {
        Trade trade;
        LegWrapper wrapper;
        ISpecificLegView gridView;

        public LegView(Trade trade_, Leg leg)
        {
            InitializeComponent();
            trade = trade_;
            wrapper = new LegWrapper(leg);
            // The specific view inherits this context, so both bind through Model.
            DataContext = wrapper;
        }

        public void AddSpecificView(UserControl defView, ISpecificLegView gridView_)
        {
            gridView = gridView_;
            specificLayout.Content = defView;
            gridLayout.Content = gridView;
            gridView.RefreshSchedule(wrapper.CashFlowList);
        }

        /// <summary>
        /// Regenerates the leg's flows from the trade date to the maturity with the leg's
        /// scheduler; the new flows replace the leg's cash-flow list.
        /// </summary>
        public void Schedule()
        {
            CashFlow[] cfs = wrapper.Model.ScheduleCashFlows(trade.TradeDate, trade.Maturity);
            wrapper.CashFlowList = cfs;
            gridView.RefreshSchedule(wrapper.CashFlowList);
        }
    }
}
