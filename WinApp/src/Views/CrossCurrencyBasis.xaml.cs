/*
 * Loads the control's XAML markup; no quote is passed or bound here.
 */
using System.Windows.Controls;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
	public partial class CrossCurrencyBasis : UserControl
	{
		public					CrossCurrencyBasis()
		{
			this.InitializeComponent();
		}
	}
}
