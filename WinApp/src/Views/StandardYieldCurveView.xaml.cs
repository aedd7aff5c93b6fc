/*
 * Editor view for standard yield curves: OIS, Libor, tenor basis, cross-currency, bond and credit.
 * OpenObject loads the curve and binds the rate grid to MarketRateList. It shows the panels for
 * the curve's class and then calls Refresh, which builds the zeroCurve report for the pricing date
 * and shows its first three columns. Calibrate_Handler reloads the curve and its market data,
 * overwrites each quote with the value from the matching report row, calibrates, and writes term,
 * pillar date and discount factor back into the same rows. Calibrate and Upload both work on the
 * zeroCurve rows from the last Refresh, and Calibrate requires those rows to match GetQuotes by
 * position and ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TalriTia;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using CustomUI;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for StandardYieldCurveView.xaml
    /// </summary>
    public partial class StandardYieldCurveView : YieldCurveView
    {
        /// <summary>
        /// Set by OpenObject to the curve being edited; every handler reads it.
        /// </summary>
        private YieldCurve thisModel;
        /// <summary>
        /// Rows of the zero-curve report; Refresh replaces the array, Calibrate updates its rows in
        /// place, and Upload reads its IDs and quote values.
        /// </summary>
        private ZeroCurveReport[] zeroCurve;
        #region Constructor
        public StandardYieldCurveView()
        {
            InitializeComponent();

            tag = "Standard";
            title = "Yield Curve";
            // pricingSchedule.PricingDate, shown in this box, is the date Refresh, Calibrate and
            // Upload all use.
            valDateBox.DataContext = pricingSchedule;
        }
        #endregion
        #region GUIEvents
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
           
            AddTitleButton(Refresh_Handler, "Refresh", "Refresh calibration grid with latest rates");
            // Calibrate is added without a tooltip.
            AddTitleButton(Calibrate_Handler, "Calibrate", null);
            AddTitleButton(Upload_Handler, "Upload", "Upload market data to database");
        }
        private void OpenQuote_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The index of the selected row picks the MarketRate whose ID names the quote to
                // open in the main window.
                int i = rateGrid.SelectedRowIndex();
                MarketRate channel = (MarketRate)rateGrid.Items.GetItemAt(i);

                App.GetMainWindow().OpenQuote(channel.ID);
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
        private void Bump_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The bump is parsed before the loop, so text that is not a number throws with no
                // Shift changed; the bump adds to any existing shift, e.g. 0.5 applied twice to a
                // shift of 0 gives 1.
                double bump = double.Parse(bumpBox.Text);
                foreach (MarketRate mr in thisModel.MarketRateList)
                {
                    mr.Shift = mr.Shift + bump;
                }
                // Shift is changed on the rate objects directly, so the grid view is refreshed to
                // redisplay them.
                rateGrid.Items.Refresh();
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
        private void Upload_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Date pricingDate = pricingSchedule.PricingDate;
                // Uploads the report rows from the last Refresh, not the rate grid's market rates.
                int length = zeroCurve.Length;

                DataBase marketDb = WinDb.MarketDb;
                for (int i = 0; i < length; i++)
                {
                    string id = zeroCurve[i].ID;
                    double quoteValue;
                    // QuoteValue is parsed from its string form. A row that does not parse stops
                    // the loop with a 1-based row number, and rows before it have already been
                    // written: a failure at index 2 reports Row = 3 after two quotes were added.
                    if (double.TryParse(zeroCurve[i].QuoteValue.ToString(), out quoteValue))
                    {
                        marketDb.AddQuote(id, pricingDate, quoteValue);
                    }
                    else
                    {
                        throw new Exception("Invalid input at Row = " + (i + 1).ToString());
                    }
                }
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
        private void RemoveItem_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Prompt.OKCancel("Remove quote", "Are you sure you want to remove the selected quote?"))
                {
                    // As with adding, the grid returns the new list, which replaces
                    // MarketRateList.
                    thisModel.MarketRateList = rateGrid.RemoveItem<MarketRate>(thisModel.MarketRateList);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }
        private void AddItem_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                string tag = ((Control)sender).Tag.ToString();
                string selected;
                if (ObjectLoader.Select("Quotes", out selected))
                {
                    // A newly added rate starts included with zero shift, and the clicked
                    // control's Tag is passed through to AddItem.
                    thisModel.MarketRateList = rateGrid.AddItem<MarketRate>(new MarketRate() { Include = true, ID = selected, Shift = 0 }, thisModel.MarketRateList, tag);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }
        private void Calibrate_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Date pricingDate = pricingSchedule.PricingDate;

                // The curve is set up from the config database and its market data loaded for the
                // pricing date before its quotes are read.
                thisModel.Set(WinDb.ConfigDb, true);
                thisModel.SetMarketData(pricingDate, WinDb.MarketDb);
                InterestRateQuote[] iRateQuotes = thisModel.GetQuotes();

                int length = iRateQuotes.Length;
                // Quotes and report rows are paired by index, so counts must agree and each index
                // must carry the same ID; a mismatch aborts before calibration, though quotes at
                // earlier indices have already been overwritten.
                if (length != zeroCurve.Length)
                {
                    throw new Exception("Size mismatch in curve definition");
                }

                for (int i = 0; i < length; i++)
                {
                    InterestRateQuote q = iRateQuotes[i];
                    string quoteId = q.ID;

                    string zeroCurveId = zeroCurve[i].ID;
                    if (quoteId != zeroCurveId)
                    {
                        throw new Exception("ID mismatch in curve definition");
                    }

                    q.UpdateFromDbValue(Convert.ToDouble(zeroCurve[i].QuoteValue));
                }

                thisModel.Calibrate(pricingDate);
                Date[] pillars;
                double[] discountFactor;
                // Pillars returns parallel arrays of dates and discount factors; results are
                // written back by quote index, so exactly one pillar per quote is required.
                thisModel.Pillars(out pillars, out discountFactor);

                int numPillars = pillars.Length;
                if (numPillars != length)
                {
                    throw new Exception("Size mismatch in calibration result");
                }

                for (int i = 0; i < numPillars; i++)
                {
                    // Term comes from the quote's Expiry, pillar date and discount factor from the
                    // calibrated curve at the same index.
                    zeroCurve[i].Term = iRateQuotes[i].Expiry();
                    zeroCurve[i].PillarDate = pillars[i].ToString();
                    zeroCurve[i].DiscountFactor = discountFactor[i];
                }

                // zeroCurve is the same array instance with rows changed in place; assigning it
                // again without first clearing ItemsSource would not make the grid reload.
                resultGrid.ItemsSource = null;
                resultGrid.ItemsSource = zeroCurve;

                resultGrid.Visibility = Visibility.Visible;
                // Columns 3 and 4, collapsed by HideResults, stay hidden until a calibration has
                // filled them.
                resultGrid.Columns[3].Visibility = Visibility.Visible;
                resultGrid.Columns[4].Visibility = Visibility.Visible;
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

        private void Refresh_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Refresh();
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
        #endregion
        #region Helper Methods
        private void Refresh()
        {
            Date pricingDate = pricingSchedule.PricingDate;
            // Each refresh builds a new report array, discarding earlier calibration results, so
            // HideResults collapses the calibration columns before the new rows are shown.
            zeroCurve = thisModel.ZeroCurveReport(pricingDate, WinDb.ConfigDb, WinDb.MarketDb);

            HideResults();

            resultGrid.ItemsSource = zeroCurve;
            resultGrid.Visibility = Visibility.Visible;

            // Only columns 0 to 2 are shown here; Calibrate reveals 3 and 4.
            for (int i = 0; i < 3; i++)
            {
                resultGrid.Columns[i].Visibility = Visibility.Visible;
            }
        }

        #endregion
        #region Inherited
        protected override void OpenObject(string id)
        {
            model = YieldCurveFactory.Get(id, WinDb.ConfigDb, true);

            thisModel = (YieldCurve)model;
            definitionLayout.DataContext = thisModel;

            rateGrid.ItemsSource = thisModel.MarketRateList;
            Visibility show = Visibility.Visible;
            rateGrid.Visibility = show;
            // HideAll also hides the result grid, which Refresh shows again at the end of this
            // method.
            HideAll();

            string type = model.Type;
            // Panels are chosen by the model's class; the Type string is only used in the error
            // message.
            if (model is OISCurve)
            {
                optimizer.Visibility = show;
            }
            else if (model is LiborCurve)
            {
                optimizer.Visibility = show;
                liborPanel.Visibility = show;
                cvxPanel.Visibility = show;
            }
            else if (model is TenorCurve)
            {
                optimizer.Visibility = show;
                tenorPanel.Visibility = show;
                cvxPanel.Visibility = show;
            }
            else if (model is CrossCurrencyCurve)
            {
                optimizer.Visibility = show;
                xccyPanel.Visibility = show;
            }
            else if (model is BondCurve)
            {
                optimizer.Visibility = show;
            }
            else if (model is CreditCurve)
            {
                optimizer.Visibility = show;
                cdsPanel.Visibility = show;
            }
            else
            {
                throw new Exception("Invalid " + modelType + " type: " + type);
            }

            // Refresh runs last, so a freshly opened curve already has report rows for Calibrate
            // and Upload.
            Refresh();
        }

        private void HideAll()
        {
            Visibility hide = Visibility.Collapsed;

            optimizer.Visibility = hide;
            liborPanel.Visibility = hide;
            cvxPanel.Visibility = hide;
            tenorPanel.Visibility = hide;
            xccyPanel.Visibility = hide;
            cdsPanel.Visibility = hide;

            HideResults();
        }

        private void HideResults()
        {
            Visibility hide = Visibility.Collapsed;

            resultGrid.Columns[3].Visibility = hide;
            resultGrid.Columns[4].Visibility = hide;
            resultGrid.Visibility = hide;
        }

        protected override void SetDisplayType()
        {
            // Only "Tenor" and "CrossCurrency" get labels that differ from their type string; an
            // unknown type throws.
            string type = model.Type;
            switch (type)
            {
                case "OIS":
                    model.DisplayType = "OIS";
                    break;
                case "Libor":
                    model.DisplayType = "Libor";
                    break;
                case "Tenor":
                    model.DisplayType = "Tenor Basis";
                    break;
                case "CrossCurrency":
                    model.DisplayType = "FX/XCcy";
                    break;
                case "Credit":
                    model.DisplayType = "Credit";
                    break;
                case "Bond":
                    model.DisplayType = "Bond";
                    break;
                default:
                    throw new Exception("Invalid " + modelType + " type: " + type);
            }
        }
        #endregion
    }
}
