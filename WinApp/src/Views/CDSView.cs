/*
 * WPF trade view for a CDS. OpenObject loads the trade by id and sets the typed model and the leg
 * view, so it must run before either button handler. OnApplyTemplate adds the Price and Schedule
 * buttons and the term checkbox and text box to the title area. Schedule can first recompute
 * maturity from the trade date plus the term, then regenerates the leg schedule. Price calculates
 * with the dates from pricingSchedule and shows the resulting report.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TalriTia;
using TalriTia.Trades;
using CustomUI;

namespace WinApp.Views
{
    public partial class CDSView : TradeView
    {

        /// <summary>
        /// Typed alias of the base-class model; both are assigned together in OpenObject.
        /// </summary>
        CDS thisModel;
        LegView legView;
        CheckBox mtyModeBox;
        TextBox termBox;

        public CDSView()
        {
            InitializeComponent();
            tag = "CDS";
            title = "CDS";
            displayType = "CDS";
            // Price_Handler reads PricingDate and SettlDate from pricingSchedule, which these date
            // controls edit.
            dateLayout.DataContext = pricingSchedule;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AddTitleButton(Price_Handler, "Price");
            AddTitleButton(Schedule_Handler, "Schedule");
            Label mtyModeLabel = new Label { Content = "Use term", VerticalAlignment = VerticalAlignment.Center };
            mtyModeBox = new CheckBox { Margin = new Thickness(5, 0, 0, 0), IsChecked = true };
            // The "5Y" default is only parsed into a Period when Schedule runs.
            termBox = new TextBox { Text = "5Y", Width = 40, Height = 20 };
            Binding bnd_term = new Binding
            {
                Source = mtyModeBox,
                Converter = new FalseToHiddenConverter(),
                Path = new PropertyPath("IsChecked")
            };
            // Label.VisibilityProperty is the inherited UIElement property, so this binding works
            // on the TextBox.
            BindingOperations.SetBinding(termBox, Label.VisibilityProperty, bnd_term);
            StackPanel layout = new StackPanel();
            layout.Children.Add(mtyModeLabel);
            layout.Children.Add(mtyModeBox);
            layout.Children.Add(termBox);
            AddTitleItem(layout);
        }

        private void Schedule_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // With "Use term" checked, the leg's scheduler turns the trade date plus the term
                // into a new maturity, which overwrites the trade's current maturity.
                if (mtyModeBox.IsChecked.Value)
                {
                    Period term = new Period(termBox.Text);
                    Date mty = ((LegScheduler)SchedulerFactory.Get(thisModel.Leg.SchedulerID, WinDb.ConfigDb)).Maturity(thisModel.TradeDate, term);
                    thisModel.Maturity = mty;
                    // Clearing the context before reassigning the same object makes the bindings
                    // re-read the changed maturity; setting the same reference again would not
                    // refresh them.
                    definitionLayout.DataContext = null;
                    definitionLayout.DataContext = model;
                }
                // Runs in both modes, so an unchecked box regenerates the schedule from the
                // maturity already on the trade.
                legView.Schedule();
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                // Restores the cursor even when scheduling throws.
                Mouse.OverrideCursor = null;
            }
        }

        private void Price_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The steps run in order: Set against ConfigDb, market data for the pricing date,
                // then the calculation. If any step throws, Prompt.Error reports it and the
                // previous report stays displayed, because the assignments below are skipped.
                model.Set(WinDb.ConfigDb, true);
                Date pricingDate = pricingSchedule.PricingDate;
                Date settlement = pricingSchedule.SettlDate;
                thisModel.SetMarketData(pricingDate, WinDb.MarketDb);
                thisModel.SetCalculateAll(true);
                thisModel.Calculate(pricingDate, settlement);
                PricingReport pr = thisModel.PricingReport();
                // The null reset forces the report bindings to refresh even if the same report
                // object comes back.
                pricingView.DataContext = null;
                pricingView.DataContext = pr;
                pricingLayout.DataContext = pr;
                netLayout.Visibility = Visibility.Visible;
                // SetExerciseType collapses cash flows when a trade opens; they only appear after
                // a price succeeds.
                pricingView.SetCashFlowVisibility(Visibility.Visible);
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        protected override void OpenObject(string id)
        {
            // The cast throws if the trade stored under the id is not a CDS.
            model = TradeFactory.Get(id, WinDb.ConfigDb);
            thisModel = (CDS)model;
            definitionLayout.DataContext = model;
            Leg leg = thisModel.Leg;
            legView = new LegView(thisModel, leg);
            // legView is kept in a field because Schedule_Handler calls it later.
            LegFactory.AddSpecificView(leg, legView, legPanel);
            SetExerciseType();
        }

        private void SetExerciseType()
        {
            pricingView.SetCashFlowVisibility(Visibility.Collapsed);
            pricingView.SetExerciseType(true, true);
            // Hidden, unlike Collapsed, keeps the exotic net area's layout space.
            netExoticLayout.Visibility = Visibility.Hidden;
        }
    }
}
