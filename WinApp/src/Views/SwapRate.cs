using System.Windows;
using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for SwapRate.xaml
    /// </summary>
    public partial class SwapRate : UserControl
    {
        /// <summary>
        /// Panel shown by InterestRateView for swap rate quotes.
        /// </summary>
        public SwapRate()
        {
            InitializeComponent();
        }
    }
}
