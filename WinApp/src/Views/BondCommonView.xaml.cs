#region using directives

using System.Windows.Controls;

#endregion

namespace WinApp.Views
{
	/// <summary>
	///  Interaction logic for BondCommon.xaml
	/// </summary>
	public partial class BondCommonView : UserControl
	{
		/// <summary>
		/// Holds only the trade date and maturity boxes, with no logic of its own.
		/// </summary>
		public BondCommonView()
		{
			this.InitializeComponent();
			// The DataContext is the bond, so the boxes show its dates.
			tradeDateBox.Path = "TradeDate";
			maturityBox.Path = "Maturity";
		}
	}
}
