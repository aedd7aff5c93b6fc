using System.Windows;
using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for TenorBasis.xaml
    /// </summary>
    public partial class TenorBasis : UserControl
    {
        /// <summary>
        /// Panel shown by InterestRateView for tenor basis quotes.
        /// </summary>
        public TenorBasis()
        {
            InitializeComponent();
        }
    }
}
