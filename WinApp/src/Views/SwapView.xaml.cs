/*
 * Shows a swap trade and prices it. OpenObject loads the trade by id, builds one LegView per leg
 * and, for any swap that is not fix-float, tenor or OIS, fills the exotic tabs. OnApplyTemplate
 * adds Price and Schedule buttons and a "Use term" checkbox with a term box to the title bar.
 * Schedule can first reset maturity from trade date plus term, then re-schedules both legs.
 * Price_Handler hands Price to a ParallelWorker, and UpdatePricing then shows the report or the
 * error; both handlers use thisModel, so OpenObject must have run first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using Xceed.Wpf.AvalonDock.Layout;

using TalriTia;
using TalriTia.Trades;

using CustomUI;

namespace WinApp.Views
{
    public partial class SwapView : TradeView
    {
        /// <summary>
        /// Same object as model, cast to Swap in OpenObject; null until then.
        /// </summary>
        Swap thisModel;
        LegView leg1View;
        LegView leg2View;
        /// <summary>
        /// Built in OnApplyTemplate rather than in XAML, so it is null before the template is
        /// applied.
        /// </summary>
        System.Windows.Controls.CheckBox mtyModeBox;
        System.Windows.Controls.TextBox termBox;

        /// <summary>
        /// Runs Price, then passes the exception it threw, or null, to UpdatePricing.
        /// </summary>
        ParallelWorker parallelPricer;

        public SwapView(string tag_)
        {
            InitializeComponent();
            tag = tag_;
            title = "Swap";

            // Price reads PricingDate and SettlDate from this same pricingSchedule object.
            dateLayout.DataContext = pricingSchedule;
            parallelPricer = new ParallelWorker(Price, UpdatePricing);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddTitleButton(Price_Handler, "Price", null);
            AddTitleButton(Schedule_Handler, "Schedule", null);

            System.Windows.Controls.Label lbl = new System.Windows.Controls.Label { Content = "Use term", VerticalAlignment = System.Windows.VerticalAlignment.Center };

            mtyModeBox = new System.Windows.Controls.CheckBox { Margin = new Thickness(5, 0, 0, 0), IsChecked = true };

            termBox = new System.Windows.Controls.TextBox { Text = "5Y", Width = 40, Height = 20 };
            // Ties the term box's Visibility to the checkbox's IsChecked through
            // FalseToHiddenConverter.
            Binding binding = new Binding();
            binding.Source = mtyModeBox;
            binding.Converter = new FalseToHiddenConverter();
            binding.Path = new PropertyPath("IsChecked");
            termBox.SetBinding(System.Windows.Controls.TextBox.VisibilityProperty, binding);

            System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
            panel.Children.Add(lbl);
            panel.Children.Add(mtyModeBox);
            panel.Children.Add(termBox);

            AddTitleItem(panel);
        }

        void Schedule_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            
            try
            {
                // When checked, maturity comes from the first leg's scheduler: trade date plus a
                // term such as the default "5Y".
                if (mtyModeBox.IsChecked.Value)
                {
                    Period term = new Period(termBox.Text);
                    TalriTia.Date maturity = ((LegScheduler)SchedulerFactory.Get(thisModel.Leg1().SchedulerID, WinDb.ConfigDb, true)).Maturity(thisModel.TradeDate, term);
                    thisModel.Maturity = maturity;
                    // Clearing DataContext before setting it to the same model makes the bindings
                    // read the new Maturity again; assigning the unchanged object alone would not
                    // refresh them.
                    definitionLayout.DataContext = null;
                    definitionLayout.DataContext = model;
                }
                
                // Runs after any maturity change above, so both legs are re-scheduled against the
                // updated trade.
                leg1View.Schedule();
                leg2View.Schedule();
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                // Restores the cursor whether scheduling succeeded or failed.
                Mouse.OverrideCursor = null;
            }
        }

        private void Price()
        {
            model.Set(WinDb.ConfigDb, true);

            Date pricingDate = pricingSchedule.PricingDate;
            Date settlDate = pricingSchedule.SettlDate;

            thisModel.SetMarketData(pricingDate, WinDb.MarketDb);
            thisModel.SetCalculateAll(true);
            // Clears old timings, so the runtime grid in UpdatePricing lists only this run.
            Timer.Clear();
            thisModel.CalculateWithTimer(pricingDate, settlDate);
        }

        private void UpdatePricing(Exception ex)
        {
            // Resets the wait cursor set in Price_Handler, on success and on error alike.
            Cursor = Cursors.Arrow;
            if (ex == null)
            {
                TalriTia.Trades.PricingReport pricingReport = thisModel.PricingReport();
                
                // Cleared first so the view rebinds even if the report object is unchanged.
                pricingView.DataContext = null;
                pricingView.DataContext = pricingReport;

                pricingLayout.DataContext = pricingReport;

                // These panels stay as SetExerciseType left them until a successful pricing makes
                // them visible.
                netLayout.Visibility = Visibility.Visible;
                pricingView.SetCashFlowVisibility(Visibility.Visible);

                runtimeGrid.ItemsSource = Timer.Records();
                runtimeLayout.Visibility = Visibility.Visible;
            }
            else
            {
                Prompt.Error(ex);
            }
        }

        private void Price_Handler(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            try
            {
                parallelPricer.Execute();
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        /// <summary>
        /// Loads the trade and creates both leg views; each leg's specific view is added to its
        /// panel through LegFactory.
        /// </summary>
        protected override void OpenObject(string id)
        {
            model = TradeFactory.Get(id, WinDb.ConfigDb, true, true);
            thisModel = (Swap)model;

            definitionLayout.DataContext = model;

            Leg leg1 = thisModel.Leg1();
            leg1View = new LegView(thisModel, leg1);
            LegFactory.AddSpecificView(leg1, leg1View, leg1Panel);
            
            Leg leg2 = thisModel.Leg2();
            leg2View = new LegView(thisModel, leg2);
            LegFactory.AddSpecificView(leg2, leg2View, leg2Panel);

            // Must follow the assignment of thisModel, because SetExerciseType casts it.
            SetExerciseType();
        }

        void SetExerciseType()
        {
            string typ = model.Type;

            // Only these three types count as plain; any other swap is cast to ExoticSwap below,
            // which throws if it is not one.
            bool plain = (model is FixFloatSwap || model is TenorSwap || model is OISwap);
            pricingView.SetExerciseType(plain, false);
            Visibility netFlag = Visibility.Visible;
            Visibility structFlag = Visibility.Collapsed;
            // Cash flows stay hidden until UpdatePricing shows them after a successful pricing.
            pricingView.SetCashFlowVisibility(structFlag);

            if (plain)
            {
                netExoticLayout.Visibility = structFlag;
                redemptionPanel.Visibility = structFlag;
            }
            else
            {
                ExoticSwap thisExotic = (ExoticSwap)thisModel;

                netExoticLayout.Visibility = netFlag;
                redemptionPanel.Visibility = netFlag;

                BermudanCallView bermudanView = new BermudanCallView(thisModel);

                // Each tab is cleared before its view is added, so opening again replaces the view
                // rather than stacking a second one.
                bCallLayout.Children.Clear();
                bCallLayout.Children.Add(bermudanView);

                TARNView tarnView = new TARNView(thisExotic.TargetRedemption, thisExotic.Leg1());

                TARNLayout.Children.Clear();
                TARNLayout.Children.Add(tarnView);


                DiscreteBarrierView discBarView = new DiscreteBarrierView(thisExotic.DiscreteBarrier, thisExotic.Leg1());
                discBarLayout.Children.Clear();
                discBarLayout.Children.Add(discBarView);

                SwapRedemptionPaymentsView redPayView = new SwapRedemptionPaymentsView();
                // The redemption tab is outside definitionLayout, so it does not inherit the swap.
                redPayView.DataContext = thisExotic;

                redPayLayout.Children.Clear();
                redPayLayout.Children.Add(redPayView);
            }
        }

        /// <summary>
        /// Chooses the display label from the trade type; fix-float and tenor swaps also compare
        /// the two leg currencies. For example, a fix-float swap with both legs in one currency
        /// gives "IRS", otherwise "XCcy IRS". Any unlisted type throws, with modelType supplying
        /// "trade" in the message.
        /// </summary>
        protected override void SetDisplayType()
        {
            string typ = model.Type;

            if (model is FixFloatSwap)
            {
                if (thisModel.Leg1().Currency == thisModel.Leg2().Currency)
                    model.DisplayType = "IRS";
                else
                    model.DisplayType = "XCcy IRS";
            }
            else if (model is TenorSwap)
            {
                if (thisModel.Leg1().Currency == thisModel.Leg2().Currency)
                    model.DisplayType = "Tenor Basis";
                else
                    model.DisplayType = "XCcy Basis";
            }
            else if (model is OISwap)
            {
                model.DisplayType = "OIS";
            }
            else if (typ == "BermudanSwap")
                model.DisplayType = "Bermudan";
            else if (typ == "PowerCMSSwap")
                model.DisplayType = "Power CMS";
            else if (typ == "CMSChooserSwap")
                model.DisplayType = "CMS Chooser";
            else if (typ == "PowerLiborSwap")
                model.DisplayType = "Power Libor";
            else if (typ == "PRDCSwap")
                model.DisplayType = "PRDC";
            else if (typ == "DigitalFXSwap")
                model.DisplayType = "Digital FX";
            else
                throw new Exception("Invalid " + modelType + " type: " + typ);
        }
    }
}
