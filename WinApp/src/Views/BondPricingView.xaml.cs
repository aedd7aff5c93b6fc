/*
 * Code-behind for a bond pricing panel whose owner calls it to relabel the legs and to show or
 * hide the exotic leg and the cash-flow area.
 */
#region using directives

using System.Windows;
using System.Windows.Controls;

#endregion

namespace WinApp.Views
{
	/// <summary>
	///  Interaction logic for BondPricing.xaml
	/// </summary>
	public partial class BondPricingView : UserControl
	{
		public BondPricingView()
		{
			this.InitializeComponent();
		}

		public void SetExerciseType(bool isVanilla)
		{
			// A vanilla bond collapses the exotic leg, so only the first leg is relabelled.
			if (isVanilla)
			{
				uLegName.Text = "Cash-Flow Leg";
				eLeg.Visibility = Visibility.Collapsed;
			}
			else
			{
				uLegName.Text = "Underlying Leg";
				eLegName.Text = "Exotic Leg";
				eLeg.Visibility = Visibility.Visible;
			}
		}

		public void SetCashFlowVisibility(Visibility v)
		{
			cashFlowLayout.Visibility = v;
		}
	}
}
