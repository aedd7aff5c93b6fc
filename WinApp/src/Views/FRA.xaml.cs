/*
 * Calls InitializeComponent and nothing more; bindings are left to others.
 */
using System.Windows.Controls;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
	public partial class FRA : UserControl
	{
		public					FRA()
		{
			this.InitializeComponent();
		}
	}
}
