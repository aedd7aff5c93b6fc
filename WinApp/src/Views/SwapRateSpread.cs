using System.Windows;
using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for SwapRateSpread.xaml
    /// </summary>
    public partial class SwapRateSpread : UserControl
    {
        /// <summary>
        /// Panel shown by InterestRateView for swap rate spread quotes.
        /// </summary>
        public SwapRateSpread()
        {
            InitializeComponent();
        }
    }
}
