/*
 * Bond view for convertible bonds. The constructor ties the date panel to the pricing schedule and
 * hands definitionPanel to the base. OpenObject loads the trade and its leg view, and
 * DisplayPricingResult shows the report and timing records after pricing.
 */
using System.Windows;
using TalriTia;
using TalriTia.Trades;

namespace WinApp.Views
{
    public partial class ConvertibleBondView : BondView
    {
        public ConvertibleBondView(string tag_)
        {
            InitializeComponent();
            tag = tag_;
            title = "Convertible Bond";
            this.dateLayout.DataContext = pricingSchedule;
            // Must be set here, since the base Schedule handler resets this panel's DataContext.
            definitionLayout = definitionPanel;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        protected override void DisplayPricingResult()
        {
            pricingLayout.DataContext = thisModel.PricingReport();
            netLayout.Visibility = Visibility.Visible;
            this.runtimeGrid.ItemsSource = Timer.Records();
            runtimeLayout.Visibility = Visibility.Visible;
        }

        protected override void OpenObject(string id)
        {
            // Open model
            model = TradeFactory.Get(id, WinDb.ConfigDb, true, true);
            // The cast throws InvalidCastException if the id loads a trade that is not a
            // ConvertibleBond.
            thisModel = (ConvertibleBond)model;
            definitionLayout.DataContext = model;

            // Open leg view
            Leg leg = thisModel.Leg();
            legView = new LegView(thisModel, leg);
            LegFactory.AddSpecificView(leg, legView, this.legPanel);
        }
    }
}
