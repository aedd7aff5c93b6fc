/*
 * Only loads the control's XAML markup and sets no data context.
 */
using System.Windows.Controls;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
	public partial class Cash : UserControl
	{
		public				Cash()
		{
			this.InitializeComponent();
		}
	}
}
