using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Common fields of a CDS: dates, curves and recovery rate. The DataContext is the CDS,
    /// inherited from CDSView's definition layout.
    /// </summary>
    public partial class CDSMainView : UserControl
    {
        public CDSMainView()
        {
            InitializeComponent();
        }
    }
}
