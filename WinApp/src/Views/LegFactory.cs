/*
 * Picks the type-specific detail and grid views for a trade leg by testing the leg's runtime type,
 * hands both to the given LegView, and then shows that LegView as the tab's content.
 */
using System;

using TalriTia.Trades;

using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;

using CustomUI;

namespace WinApp.Views
{
    public class LegFactory
    {
        

        /// <summary>
        /// The leg only chooses which view pair is built; the LegView passed in receives the pair
        /// and is reused as the tab content.
        /// </summary>
        public static void AddSpecificView(Leg leg, LegView view,TabItem panel)
        {

            // The type tests run in order and the first match wins, so a leg that passes more than
            // one test gets the views of the earliest branch.
            if (leg is FixLeg)
            {
                view.AddSpecificView(new FixedLegView(), new FixedLegGridView());
            }
            else if (leg is FundingLeg)
            {
                view.AddSpecificView(new FloatLegView(), new FloatLegGridView());
            }
            else if (leg is OILeg)
            {
                // OILeg shares the float views with FundingLeg instead of having its own pair.
                view.AddSpecificView(new FloatLegView(), new FloatLegGridView());
            }
            else if (leg is PowerLeg)
            {
                view.AddSpecificView(new PowerLegView(), new PowerLegGridView());
            }
            else if (leg is PRDCLeg)
            {
                view.AddSpecificView(new PRDCLegView(), new PRDCLegGridView());
            }
            else if (leg is DigitalLeg)
            {
                view.AddSpecificView(new DigitalLegView(), new DigitalLegGridView());
            }
            else if (leg is CapFloorLeg)
            {
                view.AddSpecificView(new CapFloorLegView(), new CapFloorLegGridView());
            }
            else if (leg is ChooserLeg)
            {
                view.AddSpecificView(new ChooserLegView(), new ChooserLegGridView());
            }
            else
            {
                // An unsupported leg throws before the tab's content is set, so the panel keeps
                // whatever it showed before.
                throw new Exception("Type not supported: " + leg.GetType().ToString());
            }
            panel.Content = view;
        }

    }
}
