using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Redemption principal of an exotic bond. The DataContext is the bond, inherited from the
    /// definition panel that holds the view.
    /// </summary>
    public partial class BondRedemptionPaymentsView : UserControl
    {
        public BondRedemptionPaymentsView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Redemption principals of the two legs of an exotic swap. The DataContext is the swap, set
    /// by SwapView.
    /// </summary>
    public partial class SwapRedemptionPaymentsView : UserControl
    {
        public SwapRedemptionPaymentsView()
        {
            InitializeComponent();
        }
    }
}
