/*
 * Base view for bond trades that adds Price and Schedule buttons and a "Use term" entry to the
 * title bar. Derived views load the trade in OpenObject and fill thisModel, legView and
 * definitionLayout, which the handlers here then use. Pricing goes to a ParallelWorker built with
 * Price as the work and UpdatePricing as the completion step, which calls the derived
 * DisplayPricingResult on success. Scheduling can first reset the maturity from the term box
 * before it reschedules the leg.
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
    public abstract class BondView : TradeView
    {
        /// <summary>
        /// Same object as model, typed as Bond; each derived OpenObject sets it.
        /// </summary>
        protected Bond thisModel;
        protected LegView legView;
        protected Panel definitionLayout; // definitionPanel in derived classes
        private CheckBox mtyModeBox;
        private TextBox termBox;
        /// <summary>
        /// Created once per view and reused by every Price click.
        /// </summary>
        private ParallelWorker parallelPricer;

        protected abstract void DisplayPricingResult();

        public BondView() : base()
        {
            // Price does the work and UpdatePricing receives the outcome, where a null exception
            // means success.
            parallelPricer = new ParallelWorker(Price, UpdatePricing);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.AddTitleButton(Price_Handler, "Price", null);
            this.AddTitleButton(Schedule_Handler, "Schedule", null);
            Label label = new Label { Content = "Use term", VerticalAlignment = VerticalAlignment.Center };
            mtyModeBox = new CheckBox { Margin = new Thickness(5, 0, 0, 0), IsChecked = true };
            termBox = new TextBox { Text = "5Y", Width = 40, Height = 20 };
            // Binds termBox.Visibility to mtyModeBox.IsChecked through the converter, so the term
            // entry follows the checkbox with no handler code.
            var binding = new Binding();
            binding.Source = mtyModeBox;
            binding.Converter = new FalseToHiddenConverter();
            binding.Path = new PropertyPath("IsChecked");
            BindingOperations.SetBinding(termBox, TextBox.VisibilityProperty, binding);
            var stack = new StackPanel();
            stack.Children.Add(label);
            stack.Children.Add(mtyModeBox);
            stack.Children.Add(termBox);
            this.AddTitleItem(stack);
        }

        private void Schedule_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // When the box is checked, the maturity is recomputed from the trade date plus the
                // typed term (for example the default "5Y") using the leg's scheduler. When it is
                // unchecked, the existing maturity is kept.
                if (mtyModeBox.IsChecked.Value)
                {
                    Period offset = new Period(termBox.Text);
                    LegScheduler scheduler = (LegScheduler)SchedulerFactory.Get(thisModel.Leg().SchedulerID, WinDb.ConfigDb, true);
                    Date maturity = scheduler.Maturity(thisModel.TradeDate, offset);
                    thisModel.Maturity = maturity;
                    // Setting the same object again would not refresh the bindings, so clearing
                    // DataContext first makes the panel show the new maturity.
                    definitionLayout.DataContext = null;
                    definitionLayout.DataContext = model;
                }
                // Runs in both modes, after any maturity change, so the leg schedule reflects it.
                legView.Schedule();
            }
            catch (Exception ex) { Prompt.Error(ex); }
            finally { Mouse.OverrideCursor = null; }
        }

        private void Price()
        {
            model.Set(WinDb.ConfigDb, true);
            Date pricingDate = pricingSchedule.PricingDate;
            Date settlDate = pricingSchedule.SettlDate;
            thisModel.SetMarketData(pricingDate, WinDb.MarketDb);
            thisModel.SetCalculateAll(true);
            // Cleared before the calculation so Timer.Records, which DisplayPricingResult shows,
            // holds only this run's timings.
            Timer.Clear();
            thisModel.CalculateWithTimer(pricingDate, settlDate);
        }

        private void UpdatePricing(Exception ex)
        {
            // Restores the cursor that Price_Handler set to Wait.
            Cursor = Cursors.Arrow;
            if (ex == null)
            {
                DisplayPricingResult();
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

        protected override void SetDisplayType()
        {
            // Each listed type gets its label; any other type throws with modelType and model.Type
            // in the message.
            if (model is CapFloor) model.DisplayType = "Cap/Floor";
            else if (model is FixBond) model.DisplayType = "Fixed-Coupon Bond";
            else if (model is FloatBond) model.DisplayType = "Floating-Rate Note";
            else if (model is PRDCBond) model.DisplayType = "PRDC Note";
            else if (model is BermudanBond) model.DisplayType = "Bermudan Note";
            else if (model is PowerLiborBond) model.DisplayType = "Power Libor Note";
            else if (model is PowerCMSBond) model.DisplayType = "Power CMS Note";
            else if (model is CMSChooserBond) model.DisplayType = "CMS Chooser Note";
            else if (model is DigitalFXBond) model.DisplayType = "Digital FX Note";
            else if (model is ConvertibleBond) model.DisplayType = "Convertible Bond";
            else throw new Exception("Invalid " + modelType + " type: " + model.Type);
        }
    }
}
