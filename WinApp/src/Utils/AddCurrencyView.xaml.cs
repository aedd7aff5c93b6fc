using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// Picks the currency added to the CSA map.
    /// </summary>
    public partial class AddCurrencyView : UserControl
    {
        public AddCurrencyView()
        {
            InitializeComponent();
        }

        public string Text
        {
            get
            {
                return currencyBox.Text;
            }
        }
    }
}
