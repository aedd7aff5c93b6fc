/*
 * Shows the upfront layout only for an Upfront quote and binds the quote as data context.
 */
using System.Windows;
using System.Windows.Controls;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
	public partial class CreditView : UserControl
	{
		public					CreditView(CreditQuote q)
		{
			this.InitializeComponent();
			this.upfrontLayout.Visibility = q is Upfront ? Visibility.Visible : Visibility.Collapsed;
			this.DataContext = q;
		}
	}
}
