/*
 * Shows an FX volatility surface and how well it fits its market quotes. OpenObject loads the
 * surface by id, binds its definition and expiry list, and starts the quote download.
 * DisplayCalibration asks the surface for its calibration target and builds four tables of one
 * FXStrip per expiry: strikes, market vols, model vols and model minus market. SetDisplayMatrix
 * picks one of these for the grid from dispBox. RefreshModel copies the edited expiry terms back
 * into the surface.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using CustomUI;
using TalriTia;
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
    public partial class FXSurfaceView : VolatilitySurfaceView
    {
        #region Fields

        /// <summary>
        /// The same object as the base class's model, held with its FX surface type so the FX
        /// members can be called without casting.
        /// </summary>
        private FXSurface thisModel;

        /// <summary>
        /// Each of the four tables holds one strip per expiry. They stay null until
        /// DisplayCalibration runs, so the grid is empty before that.
        /// </summary>
        private FXStrip[] strikeMatrix;
        private FXStrip[] mktVolMatrix;
        private FXStrip[] modVolMatrix;
        private FXStrip[] diffMatrix;

        #endregion

        #region Constructor

        public FXSurfaceView()
        {
            InitializeComponent();

            tag = "FX";
            title = "FX Surface";
            displayType = "FX";
            pricingDateBox.DataContext = pricingSchedule;
            quoteDataGrid = quoteGrid;

            // The visibility of calib grid columns 3 and 9 follows the IsChecked state of
            // use5dBox, passed through FalseToCollapsedConverter.
            Binding bindingFXQ = new Binding();
            bindingFXQ.Source = use5dBox;
            bindingFXQ.Converter = new FalseToCollapsedConverter();
            bindingFXQ.Path = new PropertyPath("IsChecked");

            BindingOperations.SetBinding(calibGrid.Columns[3], DataGridColumn.VisibilityProperty, bindingFXQ);
            BindingOperations.SetBinding(calibGrid.Columns[9], DataGridColumn.VisibilityProperty, bindingFXQ);
        }

        private void dispBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection changes that are raised before the box has loaded, such as the
            // initial selection set while the XAML is built.
            if (dispBox.IsLoaded)
            {
                SetDisplayMatrix();
            }
        }

        #endregion

        #region Override

        protected override void DisplayCalibration(Date date)
        {
            Period[] expiries;
            Date[] dates;
            double[] forwards;

            double[][] strikes;
            double[][] volatilities;

            thisModel.RetrieveCalibrationTarget(
                out expiries, out dates, out forwards, out strikes, out volatilities);

            int nE = expiries.Length;
            // The strike count comes from the first expiry and is used for every expiry, so each
            // row must have at least that many strikes.
            int nK = strikes[0].Length;

            strikeMatrix = new FXStrip[nE];
            mktVolMatrix = new FXStrip[nE];
            modVolMatrix = new FXStrip[nE];
            diffMatrix = new FXStrip[nE];

            for (int e = 0; e < nE; ++e)
            {
                string expiry = expiries[e].ToString();
                Date settle = dates[e];
                double forward = forwards[e];

                // All four strips of an expiry share its term, settle date and forward, so the
                // rows line up whichever table is shown.
                FXStrip strikeStrip = new FXStrip() { Term = expiry, Expiry = settle, Forward = forward };
                FXStrip marketVolStrip = new FXStrip() { Term = expiry, Expiry = settle, Forward = forward };
                strikeMatrix[e] = strikeStrip;
                mktVolMatrix[e] = marketVolStrip;
                strikeStrip.SetStrip(strikes[e], false);
                marketVolStrip.SetStrip(volatilities[e], true);

                FXStrip modelVolStrip = new FXStrip() { Term = expiry, Expiry = settle, Forward = forward };
                FXStrip diffStrip = new FXStrip() { Term = expiry, Expiry = settle, Forward = forward };
                modVolMatrix[e] = modelVolStrip;
                diffMatrix[e] = diffStrip;

                double[] model = new double[nK];
                double[] diff = new double[nK];

                for (int i = 0; i < nK; ++i)
                {
                    // The model is asked at the strike divided by the forward. For example, strike
                    // 1.10 with forward 1.00 is asked at 1.1.
                    double modVol = thisModel.Volatility(date, settle, strikes[e][i] / forward);
                    double mktVol = volatilities[e][i];

                    model[i] = modVol;
                    // The sign is model minus market. A model vol of 0.105 against a market vol of
                    // 0.100 gives +0.005.
                    diff[i] = modVol - mktVol;
                }

                modelVolStrip.SetStrip(model, true);
                diffStrip.SetStrip(diff, true);
            }

            // Rebinds the grid straight away, so the table chosen in dispBox shows the new
            // results.
            SetDisplayMatrix();
        }

        protected override void RefreshModel()
        {
            thisModel.QuoteList = expiryList.Select(x => x.Term).ToArray();
        }

        protected override void OpenObject(string id)
        {
            model = ImpliedVolatilityFactory.Get(id, WinDb.ConfigDb, false);
            // The cast throws if the factory returns some other kind of volatility object for this
            // id.
            thisModel = (FXSurface)model;

            definitionLayout.DataContext = model;

            // Built from thisModel, so it has to follow the cast. The grid then edits this
            // collection, which RefreshModel reads back.
            expiryList = VolatilityPeriods(thisModel.QuoteList);
            expiryGrid.ItemsSource = expiryList;

            DownloadData();
        }

        protected override string StrikeName(int i)
        {
            // Names the quote columns in smile order: at-the-money first, then risk reversal and
            // butterfly pairs at 25, 10 and 5. Any index past 6 throws.
            switch (i)
            {
                case 0:
                    return "ATM";
                case 1:
                    return "RR25";
                case 2:
                    return "BF25";
                case 3:
                    return "RR10";
                case 4:
                    return "BF10";
                case 5:
                    return "RR5";
                case 6:
                    return "BF5";
                default:
                    throw new Exception("Mismatch in FX smile format");
            }
        }

        private void SetDisplayMatrix()
        {
            // Index 0 shows strikes, 1 market vols, 2 model vols and 3 differences. Any other
            // value, such as -1 when nothing is selected, clears the grid.
            switch (dispBox.SelectedIndex)
            {
                case 0:
                    calibGrid.ItemsSource = strikeMatrix;
                    break;
                case 1:
                    calibGrid.ItemsSource = mktVolMatrix;
                    break;
                case 2:
                    calibGrid.ItemsSource = modVolMatrix;
                    break;
                case 3:
                    calibGrid.ItemsSource = diffMatrix;
                    break;
                default:
                    calibGrid.ItemsSource = null;
                    break;
            }
        }

        #endregion
    }
}
