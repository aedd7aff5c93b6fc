/*
 * Editor view for zero-rate curves, whose rates are kept by term in a ZeroRateCurveWrapper bound
 * to the rate grid. OpenObject loads the curve if the config database has an entry for the id, or
 * else builds a new USD ZeroRateCurve with linear zero-rate interpolation. Stored curves are
 * filled from the zero-curve report for the pricing date, while new curves get the wrapper's dummy
 * rows. Upload first calls RefreshModel, which rebuilds the market rates and a ZeroRate quote for
 * each row. It then sets the model from the config database and writes each row's value to the
 * market database for the pricing date.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using TalriTia;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using CustomUI;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for ZeroRateCurveView.xaml
    /// </summary>
    public partial class ZeroRateCurveView : YieldCurveView 
    {
        /// <summary>
        /// Same object as the inherited model, cast to YieldCurve by OpenObject.
        /// </summary>
        private YieldCurve thisModel;
        /// <summary>
        /// Created by OpenObject around thisModel; its RateList is the rate grid's source and is
        /// indexed in step with the market rates in RefreshModel.
        /// </summary>
        private ZeroRateCurveWrapper w;
        #region Constructor
        public ZeroRateCurveView()
        {
            InitializeComponent();

            tag = "ZeroRate";
            modelType = "zero-rate curve";
            title = "Zero-Rate Curve";
            // displayType is fixed here, since this view handles only one curve type.
            displayType = "Zero-Rate";
            valDateBox.DataContext = pricingSchedule;
        }
        #endregion
        #region GUIEvents
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddTitleButton(Refresh_Handler, "Refresh", "Refresh calibration grid with latest rates");
            AddTitleButton(Upload_Handler, "Upload", "Upload zero-rate values to database");
        }
        private void Upload_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Date pricingDate = pricingSchedule.PricingDate;

                // Market rates and quote definitions are rebuilt from the grid rows before the
                // curve is set from the config database and values are uploaded.
                RefreshModel();
                model.Set(WinDb.ConfigDb, true);

                DataBase marketDb = WinDb.MarketDb;
                for (int i = 0; i < w.RateList.Count; i++)
                {
                    double quoteValue;
                    // Values are parsed from their string form; a bad row stops the upload with a
                    // 1-based row number, and rows before it have already been written.
                    if (double.TryParse(w.RateList[i].Value.ToString(), out quoteValue))
                    {
                        marketDb.AddQuote(w.RateList[i].ID, pricingDate, quoteValue);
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
        protected override void RefreshModel()
        {
            // mrList and w.RateList are read at the same index below, so MarketRates must yield
            // one rate per row in the same order.
            thisModel.MarketRateList = w.MarketRates();
            MarketRate[] mrList = thisModel.MarketRateList;
            int length = mrList.Length;
            string type = "ZeroRate";

            // Create quote factories for all market rates
            for (int i = 0; i < length; i++)
            {
                string id = mrList[i].ID;
                // Each quote takes its maturity from the row's Term and its currency from the
                // curve.
                ZeroRate q = new ZeroRate()
                {
                    ID = id,
                    Type = type,
                    Maturity = new Date(w.RateList[i].Term),
                    Currency = thisModel.Currency
                };
                // Each quote is created against the config database, then removed from
                // ObjectFactory<Quote> by its ID.
                QuoteFactory.Create(q, WinDb.ConfigDb);
                ObjectFactory<Quote>.Remove(q.ID);
            }
        }
        private void Refresh()
        {
            Date pricingDate = pricingSchedule.PricingDate;
            // Report rows for the pricing date are copied into the wrapper, and the grid is
            // rebound to its RateList.
            w.SetList(thisModel.ZeroCurveReport(pricingDate, WinDb.ConfigDb, WinDb.MarketDb));
            rateGrid.ItemsSource = w.RateList;
        }
        #endregion
        #region Inherited
        protected override void OpenObject(string id)
        {
            // Whether the id exists under Curves decides between loading the stored curve and
            // building a new default one.
            bool entryExists = WinDb.ConfigDb.EntryExists(id, ObjectCategory.Curves);
            if (entryExists)
            {
                model = YieldCurveFactory.Get(id, WinDb.ConfigDb, true);
            }
            else
            {
                // A new curve is only built in memory here, with USD and linear zero-rate
                // interpolation as defaults.
                model = new ZeroRateCurve()
                {
                    ID = id,
                    Currency = "USD",
                    Type = "ZeroRate",
                    DisplayType = "Zero-Rate",
                    InterpolationType = "LinearZeroRate"
                };
            }

            thisModel = (YieldCurve)model;

            // A stored entry may be another curve class; this throws after model has already been
            // replaced.
            if (!(thisModel is ZeroRateCurve))
            {
                throw new Exception("Invalid " + modelType + " type: " + model.Type);
            }

            w = new ZeroRateCurveWrapper(thisModel);
            definitionLayout.DataContext = thisModel;

            // An id with no stored entry skips the report and gets placeholder rows from SetDummy.
            if (entryExists)
            {
                Refresh();
            }
            else
            {
                w.SetDummy();
                rateGrid.ItemsSource = w.RateList;
            }
        }
        #endregion
    }
}
