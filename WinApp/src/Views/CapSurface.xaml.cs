/*
 * Shows a cap/floor implied volatility surface. OpenObject loads the surface by id, binds it to
 * the definition panel and the expiry grid, builds an editable strike list and then calls
 * DownloadData. RefreshModel writes the edited expiry terms and strike values back into the model.
 * DisplayCalibration builds four tables over the same expiry rows: strikes, market vols, model
 * vols and model minus market. The selection box picks which table is visible. thisModel and
 * strikeList are only set in OpenObject, so RefreshModel and DisplayCalibration need it to have
 * run first.
 */
namespace WinApp.Views
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using CustomUI;
    using TalriTia;
    using TalriTia.Market;

    public partial class CapSurfaceView : VolatilitySurfaceView
    {    
        /// <summary>
        /// The same object as the inherited model, cast to CapSurface so surface-specific members
        /// can be reached.
        /// </summary>
        private CapSurface thisModel;
        private ObservableCollection<CapStrike> strikeList;
        private ObservableCollection<Record> strikeMatrix;

        /// <summary>
        /// These share the row layout and column headers of strikeMatrix, and their values are in
        /// percent.
        /// </summary>
        private ObservableCollection<Record> mktVolMatrix;
        private ObservableCollection<Record> modVolMatrix;
        private ObservableCollection<Record> diffMatrix;

        public CapSurfaceView()
        {
            InitializeComponent();
            tag = "Cap";
            title = "Cap/Floor Surface";
            displayType = "Cap/Floor";
            pricingDateBox.DataContext = pricingSchedule;
            quoteDataGrid = quoteGrid;
        }

        private void dispBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes raised before the box is loaded; after that, each change re-runs
            // SetDisplayMatrix.
            if (dispBox.IsLoaded)
                SetDisplayMatrix();
        }

        protected override void RefreshModel()
        {
            // The row order in each grid becomes the element order of the arrays written back to
            // the model.
            thisModel.QuoteList = expiryList.Select(x => x.Term).ToArray();
            thisModel.Strikes = strikeList.Select(x => x.Value).ToArray();
        }

        protected override void OpenObject(string id)
        {
            model = ImpliedVolatilityFactory.Get(id, WinDb.ConfigDb, false);
            thisModel = (CapSurface)model;
            definitionLayout.DataContext = model;

            expiryList = VolatilityPeriods(thisModel.QuoteList);
            expiryGrid.ItemsSource = expiryList;
            
            int rows = thisModel.Strikes.Length;
            strikeList = new ObservableCollection<CapStrike>();
            for (int i = 0; i < rows; i++)
                strikeList.Add(new CapStrike { Name = StrikeName(i), Value = thisModel.Strikes[i] });
            strikeGrid.ItemsSource = strikeList;

            DownloadData();
        }

        protected override string StrikeName(int i)
        {
            return "K" + (i + 1);
        }

        protected override void DisplayCalibration(Date date)
        {
            double[] xt;
            double[] xs;
            Date[] xd;
            double[][] k;
            double[][] price;
            // For expiry row r, xt[r] is the time, xd[r] the date, xs[r] the ATM forward, k[r] the
            // strikes and price[r] the market vols.
            thisModel.RetrieveCalibrationTarget(out xt, out xd, out xs, out k, out price);
            int rows = xt.Length;
            // Column count comes from the first row, so at least one row is needed and every row
            // must be as long as the first.
            int cols = k[0].Length;

            // Columns 0 to 2 hold expiry, time and forward; with 5 strikes, dims is 8 and the
            // headers run Expiry, Time, Forward, K1 to K5.
            int vOffset = 3; 
            int dims = vOffset + cols;   
            String[] names = new String[dims];  
            names[0] = "Expiry";
            names[1] = "Time";
            names[2] = "Forward";
            for (int c = 0; c < cols; c++)
                names[vOffset + c] = StrikeName(c);

            object[][] ks = new object[rows][].SetSize(dims);
            object[][] vm = new object[rows][].SetSize(dims);
            object[][] vf = new object[rows][].SetSize(dims);
            object[][] diff = new object[rows][].SetSize(dims);

            for (int r = 0; r < rows; r++)
            {
                double tenor = xt[r];        
                Date expiry = xd[r];
                double atmFwd = xs[r];

                ks[r][0] = expiry;
                ks[r][1] = tenor;
                // Forward and strikes are shown times 100, so a forward of 0.035 is shown as 3.5.
                ks[r][2] = atmFwd * 100;

                vm[r][0] = expiry;
                vm[r][1] = tenor;
                vm[r][2] = atmFwd * 100;

                vf[r][0] = expiry;
                vf[r][1] = tenor;
                vf[r][2] = atmFwd * 100;

                diff[r][0] = expiry;
                diff[r][1] = tenor;
                diff[r][2] = atmFwd * 100;

                for (int c = 0; c < cols; c++)
                {
                    ks[r][vOffset + c] = k[r][c] * 100;
                    double mktVol = price[r][c] * 100;
                    // The model is queried at moneyness strike/forward, so k = 0.04 with forward
                    // 0.035 gives 1.142857. The difference is in vol points, so 20.5 model against
                    // 20.0 market gives 0.5.
                    double modVol = thisModel.Volatility(date, expiry, k[r][c] / atmFwd) * 100;    
                    vm[r][vOffset + c] = mktVol;
                    vf[r][vOffset + c] = modVol;
                    diff[r][vOffset + c] = modVol - mktVol;
                }
            }

            strikeMatrix = RecordHelper.Records(names, ks);
            mktVolMatrix = RecordHelper.Records(names, vm);
            modVolMatrix = RecordHelper.Records(names, vf);
            diffMatrix = RecordHelper.Records(names, diff);

            BindRecordsToGrid(calibStrikeGrid, strikeMatrix);
            BindRecordsToGrid(calibMktVolGrid, mktVolMatrix);
            BindRecordsToGrid(calibModVolGrid, modVolMatrix);
            BindRecordsToGrid(calibDiffGrid, diffMatrix);

            // Runs after all four grids are rebound so visibility matches the current selection.
            SetDisplayMatrix();
        }

        private void SetDisplayMatrix()
        {
            int id = dispBox.SelectedIndex;
            Visibility hide = Visibility.Collapsed;
            Visibility show = Visibility.Visible;
            calibStrikeGrid.Visibility = hide;
            calibMktVolGrid.Visibility = hide;
            calibModVolGrid.Visibility = hide;
            calibDiffGrid.Visibility = hide;

            // Index 0 shows strikes, 1 market vols, 2 model vols and 3 the difference; any other
            // index, such as -1, leaves all four hidden.
            switch (id)
            {
                case 0: calibStrikeGrid.Visibility = show; break;
                case 1: calibMktVolGrid.Visibility = show; break;
                case 2: calibModVolGrid.Visibility = show; break;
                case 3: calibDiffGrid.Visibility = show; break;
            }
        }
    }
}
