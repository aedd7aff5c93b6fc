/*
 * Shows swap pricing with two underlying-leg sections, two exotic-leg sections and a cash-flow
 * panel. Callers relabel or hide these through SetExerciseType and SetCashFlowVisibility.
 */
namespace WinApp.Views
{
    using TalriTia;
    using CustomUI;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SwapPricingView : UserControl
    {
        public SwapPricingView()
        {
            InitializeComponent();
        }

        public void SetExerciseType(bool isVanilla, bool isCDS = false)
        {
            // isCDS only matters for vanilla trades, so (false, true) still gets the underlying
            // and exotic labels. Only the exotic branch sets the exotic leg names.
            if (isVanilla)
            {
                if (isCDS)
                {
                    uLeg1Name.Text = "Premium Leg";  uLeg2Name.Text = "Protection Leg";
                }
                else
                {
                    uLeg1Name.Text = "Leg 1"; uLeg2Name.Text = "Leg 2";
                }

                eLeg1.Visibility = Visibility.Collapsed; eLeg2.Visibility = Visibility.Collapsed;
            }
            else
            {
                uLeg1Name.Text = "Underlying Leg 1"; uLeg2Name.Text = "Underlying Leg 2";
                eLeg1Name.Text = "Exotic Leg 1"; eLeg2Name.Text = "Exotic Leg 2";
                eLeg1.Visibility = Visibility.Visible; eLeg2.Visibility = Visibility.Visible;   
            }  
        }

        public void SetCashFlowVisibility(Visibility v)
        {
            cashFlowLayout.Visibility = v;
        }
    }
}
