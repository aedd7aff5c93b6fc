/*
 * Shows a swaption volatility cube and how well it fits its quotes, one swap tenor at a time.
 * OpenObject loads the cube and fills editable tenor, expiry and strike lists. RefreshModel writes
 * those lists back before quotes are shown or calibration is read. QuotesToDisplay returns the
 * quote slice for the tenor typed in tenorBox. DisplayCalibration builds, for every tenor, four
 * tables of records: strikes, market vols, model vols and differences. SetDisplayMatrix then shows
 * the table chosen by the tenor box and the display box, in one of four dedicated grids.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Controls;

using CustomUI;
using TalriTia;
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
    public partial class SwaptionCubeView : VolatilityView
    {
        #region Fields

        /// <summary>
        /// The same object as the base class's model, held with its cube type.
        /// </summary>
        private VolatilityCube thisModel;
        private ObservableCollection<VolatilityPeriod> tenorList;
        private ObservableCollection<SwaptionStrike> strikeList;

        /// <summary>
        /// Each array is indexed by tenor position, and each entry holds one record per expiry.
        /// They are null until DisplayCalibration runs.
        /// </summary>
        private ObservableCollection<Record>[] strikeMatrix;
        private ObservableCollection<Record>[] mktVolMatrix;
        private ObservableCollection<Record>[] modVolMatrix;
        private ObservableCollection<Record>[] diffMatrix;

        #endregion

        #region Constructor

        public SwaptionCubeView()
        {
            InitializeComponent();

            tag = "Swaption";
            title = "Swaption Cube";
            displayType = "Swaption";
            pricingDateBox.DataContext = pricingSchedule;
            quoteDataGrid = quoteGrid;
        }

        private void Calibration_Update(object sender, SelectionChangedEventArgs e)
        {
            // Both combo boxes feed SetDisplayMatrix, so changes are ignored until both have
            // loaded.
            if (dispBox.IsLoaded && tenDispBox.IsLoaded)
            {
                SetDisplayMatrix();
            }
        }

        private void TenorBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return in the tenor box reloads the quotes for the typed tenor without
            // using the button.
            if (e.Key == Key.Return)
                DownloadData_Handler(sender, e);
        }

        #endregion

        #region Override

        protected override void RefreshModel()
        {
            // Copies all three edited lists back into the cube. QuotesToDisplay calls this first,
            // so grid edits take effect before the cube is set from the database.
            thisModel.TenorList = tenorList.Select(x => x.Term).ToArray();
            thisModel.ExpiryList = expiryList.Select(x => x.Term).ToArray();
            thisModel.StrikeList = strikeList.ToArray();
        }

        protected override void OpenObject(string id)
        {
            model = ImpliedVolatilityFactory.Get(id, WinDb.ConfigDb, false);
            thisModel = (VolatilityCube)model;

            definitionLayout.DataContext = model;

            tenorList = VolatilityPeriods(thisModel.TenorList);
            tenorGrid.ItemsSource = tenorList;

            expiryList = VolatilityPeriods(thisModel.ExpiryList);
            expiryGrid.ItemsSource = expiryList;

            strikeList = new ObservableCollection<SwaptionStrike>(thisModel.StrikeList);
            strikeGrid.ItemsSource = strikeList;

            // The quote grid shows one tenor of the cube: the first until another is typed.
            tenorBox.Text = thisModel.TenorList[0];
            DownloadData();
        }

        protected override Quote[][] QuotesToDisplay()
        {
            DataBase db = WinDb.ConfigDb;
            // The grid edits are pushed into the cube before Set, and Set runs before Quotes, so
            // the quotes match the current definition.
            RefreshModel();
            model.Set(db, true);

            Swaption[][][] quotes = thisModel.Quotes();

            string[] cubeTenors = tenorList.Select(x => x.Term).ToArray();
            int idx;

            // The typed tenor is upper-cased before the match, so "10y" finds a "10Y" entry. A
            // tenor not in the cube throws rather than showing another slice.
            if (!cubeTenors.Find(tenorBox.Text.ToUpper(), out idx))
                throw new Exception("Requested tenor not contained in cube definition");

            return quotes[idx];
        }

        protected override void DisplayCalibration(Date date)
        {
            Period[] expiries;
            Period[] tenors;
            Date[] dates;
            double[][] forwardRates;

            double[][][] strikes;
            double[][][] volatilities;

            thisModel.RetrieveCalibrationTarget(
                out expiries, out tenors, out dates, out forwardRates, out strikes, out volatilities);

            int nT = tenors.Length;
            int nE = expiries.Length;
            int nK = strikes[0][0].Length;
            // Each row starts with three fixed cells (expiry, date, forward), and the strike cells
            // follow them.
            int pad = 3;

            string[] cols = new string[pad + nK];
            cols[0] = "Expiry";
            cols[1] = "Date";
            cols[2] = "Forward";
            for (int i = 0; i < nK; ++i)
                cols[pad + i] = StrikeName(i);

            // These locals hide the fields of the same names. They hold the raw cell arrays per
            // tenor, and the fields, reached through this, receive the finished records.
            object[][][]
                strikeMatrix = new object[nT][][].SetSize(nE, pad + nK),
                mktVolMatrix = new object[nT][][].SetSize(nE, pad + nK),
                modVolMatrix = new object[nT][][].SetSize(nE, pad + nK),
                diffMatrix = new object[nT][][].SetSize(nE, pad + nK);

            this.strikeMatrix = new ObservableCollection<Record>[nT];
            this.mktVolMatrix = new ObservableCollection<Record>[nT];
            this.modVolMatrix = new ObservableCollection<Record>[nT];
            this.diffMatrix = new ObservableCollection<Record>[nT];

            for (int t = 0; t < nT; ++t)
            {
                Period tenor = tenors[t];

                for (int e = 0; e < nE; ++e)
                {
                    Period expiry = expiries[e];
                    Date settle = dates[e];
                    double forward = forwardRates[t][e];

                    strikeMatrix[t][e][0] = expiry;
                    strikeMatrix[t][e][1] = settle;
                    // Rates and vols are shown as percentages. A forward of 0.025 is shown as 2.5.
                    strikeMatrix[t][e][2] = forward * 100.0;

                    mktVolMatrix[t][e][0] = expiry;
                    mktVolMatrix[t][e][1] = settle;
                    mktVolMatrix[t][e][2] = forward * 100.0;

                    modVolMatrix[t][e][0] = expiry;
                    modVolMatrix[t][e][1] = settle;
                    modVolMatrix[t][e][2] = forward * 100.0;

                    diffMatrix[t][e][0] = expiry;
                    diffMatrix[t][e][1] = settle;
                    diffMatrix[t][e][2] = forward * 100.0;

                    for (int k = 0; k < nK; ++k)
                    {
                        strikeMatrix[t][e][pad + k] = strikes[t][e][k] * 100.0;

                        double mktVol = volatilities[t][e][k] * 100.0;
                        // The forward depends on both tenor and expiry. The model is asked at
                        // strike over forward for this tenor, then scaled to percent like the
                        // market vol.
                        double modVol = thisModel.Volatility(date, settle, tenor, strikes[t][e][k] / forward) * 100.0;

                        mktVolMatrix[t][e][pad + k] = mktVol;
                        modVolMatrix[t][e][pad + k] = modVol;
                        // The difference is in percentage points, model minus market. For example,
                        // 21.3 minus 20.8 gives 0.5.
                        diffMatrix[t][e][pad + k] = modVol - mktVol;
                    }
                }

                this.strikeMatrix[t] = RecordHelper.Records(cols, strikeMatrix[t]);
                this.mktVolMatrix[t] = RecordHelper.Records(cols, mktVolMatrix[t]);
                this.modVolMatrix[t] = RecordHelper.Records(cols, modVolMatrix[t]);
                this.diffMatrix[t] = RecordHelper.Records(cols, diffMatrix[t]);
            }

            // Rebuilds the tenor choices from the calibration result and selects the first tenor.
            // The explicit SetDisplayMatrix call below draws the table even if the selection event
            // does not reach it.
            tenDispBox.Items.Clear();
            for (int t = 0; t < nT; ++t)
            {
                tenDispBox.Items.Add(tenors[t].ToString());
            }
            tenDispBox.SelectedIndex = 0;
            choicePanel.Visibility = System.Windows.Visibility.Visible;

            SetDisplayMatrix();
        }

        private void SetDisplayMatrix()
        {
            int iT = tenDispBox.SelectedIndex;
            int iC = dispBox.SelectedIndex;

            Visibility vBlank = Visibility.Collapsed;
            Visibility vView = Visibility.Visible;

            // All four grids are hidden first, so at most one is visible when the method returns.
            calibStrikeGrid.Visibility = vBlank;
            calibMktVolGrid.Visibility = vBlank;
            calibModVolGrid.Visibility = vBlank;
            calibDiffGrid.Visibility = vBlank;

            // Leaves every grid hidden when no tenor is selected, when no calibration exists yet,
            // or when the index is past the computed tenors. A display index outside 0 to 3 also
            // leaves them all hidden.
            if (iT < 0 || strikeMatrix == null || iT >= strikeMatrix.Length)
                return;

            if (iC == 0)
            {
                BindRecordsToGrid(calibStrikeGrid, strikeMatrix[iT]);
                calibStrikeGrid.Visibility = vView;
                return;
            }
            if (iC == 1)
            {
                BindRecordsToGrid(calibMktVolGrid, mktVolMatrix[iT]);
                calibMktVolGrid.Visibility = vView;
                return;
            }
            if (iC == 2)
            {
                BindRecordsToGrid(calibModVolGrid, modVolMatrix[iT]);
                calibModVolGrid.Visibility = vView;
                return;
            }
            if (iC == 3)
            {
                BindRecordsToGrid(calibDiffGrid, diffMatrix[iT]);
                calibDiffGrid.Visibility = vView;
                return;
            }
        }

        protected override string StrikeName(int i)
        {
            // Column headings use the strike IDs in list order, so the list needs at least as many
            // entries as the calibration has strikes.
            return strikeList[i].ID;
        }

        #endregion
    }
}
