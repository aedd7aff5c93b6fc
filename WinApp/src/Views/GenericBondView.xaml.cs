/*
 * Bond view shared by the plain and exotic bond types. OpenObject loads the trade and its leg
 * view, then SetExerciseType decides which panels are shown. The exotic panels hold call, target
 * redemption, barrier and redemption payment views, and they appear only for types other than
 * FixBond, FloatBond and CapFloor. Cash flows stay hidden until DisplayPricingResult runs after
 * pricing.
 */
using System.Windows;
using TalriTia;
using TalriTia.Trades;

namespace WinApp.Views
{
    public partial class GenericBondView : BondView
    {
        public GenericBondView(string tag_)
        {
            InitializeComponent();
            tag = tag_;
            title = "Bond";
            this.dateLayout.DataContext = pricingSchedule;
            definitionLayout = definitionPanel;
        }

        protected override void DisplayPricingResult()
        {
            PricingReport report = thisModel.PricingReport();
            // Clearing first makes pricingView rebind even if PricingReport returns the same
            // instance as before.
            pricingView.DataContext = null;
            pricingView.DataContext = report;
            pricingLayout.DataContext = report;
            this.netLayout.Visibility = Visibility.Visible;
            pricingView.SetCashFlowVisibility(Visibility.Visible);
            this.runtimeGrid.ItemsSource = Timer.Records();
            runtimeLayout.Visibility = Visibility.Visible;
        }

        protected override void OpenObject(string id)
        {
            // Open model
            model = TradeFactory.Get(id, WinDb.ConfigDb, true, true);
            thisModel = (Bond)model;
            definitionLayout.DataContext = model;

            // Open leg view
            Leg leg = thisModel.Leg();
            legView = new LegView(thisModel, leg);
            LegFactory.AddSpecificView(leg, legView, this.legPanel);
            // Runs after thisModel and the leg view are set, because the exotic branch reads
            // thisModel.
            SetExerciseType();
        }

        private void SetExerciseType()
        {
            // Plain types hide the exotic panels and return. Every other type is cast to
            // ExoticBond below, and that cast throws if the trade is not one.
            bool isFixOrFloat = model is FixBond || model is FloatBond || model is CapFloor;
            pricingView.SetExerciseType(isFixOrFloat);
            var visibility = Visibility.Visible;
            var hidden = Visibility.Collapsed;
            // Hidden on every open and shown again by DisplayPricingResult after a pricing run.
            pricingView.SetCashFlowVisibility(hidden);
            if (isFixOrFloat)
            {
                this.netExoticLayout.Visibility = hidden;
                this.redemptionPanel.Visibility = hidden;
                return;
            }

            // exotic
            ExoticBond bond = (ExoticBond)thisModel;
            Leg leg = bond.Leg();
            this.netExoticLayout.Visibility = visibility;
            this.redemptionPanel.Visibility = visibility;

            // bermudan call
            var bCallView = new BermudanCallView(thisModel);
            // Each layout is cleared before its view is added, so reopening a trade replaces the
            // child views instead of stacking them.
            bCallLayout.Children.Clear();
            bCallLayout.Children.Add(bCallView);

            // target redemption
            var tView = new TARNView(bond.TargetRedemption, leg);
            TARNLayout.Children.Clear();
            TARNLayout.Children.Add(tView);

            // discrete barrier
            var barrierView = new DiscreteBarrierView(bond.DiscreteBarrier, leg);
            discBarLayout.Children.Clear();
            discBarLayout.Children.Add(barrierView);

            // redemption payments
            var payView = new BondRedemptionPaymentsView();
            redPayLayout.Children.Clear();
            redPayLayout.Children.Add(payView);
        }
    }
}
