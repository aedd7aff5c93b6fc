/*
 * Loads only the XAML markup, with no data context set in code.
 */
using System.Windows.Controls;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
	public partial class CrossCurrencySwapRate : UserControl
	{
		public				CrossCurrencySwapRate()
		{
			this.InitializeComponent();
		}
	}
}
