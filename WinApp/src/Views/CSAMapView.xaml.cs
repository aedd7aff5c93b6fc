/*
 * Edits a two-level CSA map: each currency row in ccyGrid owns an array of CSA-to-curve entries,
 * and mapGrid shows the array of the selected row. The constructor loads the map from the config
 * database through Open. Selecting a currency binds mapGrid to that row's inner array. The add and
 * remove handlers write the array returned by the grid helpers back into the model, which is how
 * the model picks up each edit. Save uploads the whole model when Prompt.WriteToDb returns true.
 * Handler errors are shown in a prompt and never rethrown.
 */
using TalriTia;
using TalriTia.Market;
using TalriTia.Trades;
using CustomUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinApp.Utils;


namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for CSAMapView.xaml
    /// </summary>
    public partial class CSAMapView : UserControl
    {
        /// <summary>
        /// Used in the save prompt and in the open error message.
        /// </summary>
        string modelType = "CSA map";
        /// <summary>
        /// Set only by Open. Every handler indexes into it, so it must be loaded before any edit.
        /// </summary>
        CSAMap model;

        public CSAMapView()
        {
            InitializeComponent();
            Open();
        }

        private void RemoveCSAMap_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isConfirmed = Prompt.OKCancel("Remove CSA", "Are you sure you want to remove the selected CSA?");

                if (isConfirmed)
                {
                    // The inner array being edited belongs to the currency row selected in
                    // ccyGrid, not to anything chosen in mapGrid itself.
                    Int32 curIndex = DataGridHelper.SelectedRowIndex(ccyGrid);
                    // RemoveItem returns the shortened array, and assigning it back is what
                    // changes the model; without it the removal would only show in the grid.
                    model.Map[curIndex].Map = mapGrid.RemoveItem<CSACurveMap>(model.Map[curIndex].Map);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void AddCSAMap_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked control's Tag is passed unchanged to AddItem as its type argument.
                String type = ((Control)sender).Tag.ToString();
                AddCSAView newCSAView = new AddCSAView();
                bool isConfirmed = Prompt.OKCancel("Add CSA", newCSAView);

                if (isConfirmed)
                {
                    Int32 curIndex = DataGridHelper.SelectedRowIndex(ccyGrid);
                    String csa = newCSAView.CSA;
                    String curve = newCSAView.Curve;

                    CSACurveMap newMap = new CSACurveMap() { CSA = csa, CurveID = curve };
                    // Same write-back pattern as removal: AddItem returns the extended array, and
                    // the model keeps it under the selected currency.
                    model.Map[curIndex].Map = mapGrid.AddItem<CSACurveMap>(newMap, model.Map[curIndex].Map, type);
                }

            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void RemoveCurrency_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isConfirmed = Prompt.OKCancel("Remove curve", "Are you sure you want to remove the selected curve?");

                if (isConfirmed)
                {
                    model.Map = ccyGrid.RemoveItem<CurrencyCSACurveMap>(model.Map);
                    // Selects the last remaining currency, which makes CurrencySelected rebind
                    // mapGrid. With no rows left the index is -1, meaning no selection.
                    ccyGrid.SelectedIndex = model.Map.Length - 1; ;
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void AddCurrency_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                String type = ((Control)sender).Tag.ToString();
                AddCurrencyView newCurrencyView = new AddCurrencyView();
                bool isConfirmed = Prompt.OKCancel("Add currency", newCurrencyView);

                if (isConfirmed)
                {
                    String currency = newCurrencyView.Text;
                    // A new currency starts with one placeholder entry, so its inner grid is never
                    // empty at creation.
                    CSACurveMap map = new CSACurveMap() { CSA = "MyCSA", CurveID = "MyCurveID" };
                    CSACurveMap[] list = new CSACurveMap[1];
                    list[0] = map;
                    CurrencyCSACurveMap ccym = new CurrencyCSACurveMap() { Currency = currency, Map = list };
                    model.Map = ccyGrid.AddItem<CurrencyCSACurveMap>(ccym, model.Map, type);                    
                }

            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Prompt.WriteToDb(modelType))
                {
                    // Sends the whole map, every currency and entry, in one upload.
                    WinDb.ConfigDb.UploadCSAMap(model);
                    Prompt.Success("CSA map successfully saved!");
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Open();
            }
            catch (Exception ex)
            {
                // Open already clears the wait cursor in its own finally. This path only adds the
                // failure message.
                Prompt.Error("Could not open " + modelType + "\n" + ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void CurrencySelected(object sender, RoutedEventArgs e)
        {
            // Guards against selection being cleared, for example when the index is set to -1
            // after the last currency is removed.
            if (ccyGrid.SelectedItem != null)
            {
                mapGrid.ItemsSource = model.Map[ccyGrid.SelectedIndex].Map;
            }
        }

        private void Open()
        {
            // The wait cursor is reset in the finally block even if loading throws.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                model = WinDb.ConfigDb.CSAMap();
                definitionLayout.DataContext = model;
                // Only the currency level is bound here. mapGrid stays empty until a currency is
                // selected.
                ccyGrid.ItemsSource = model.Map;
                
            }
            catch (Exception ex)
            {
                // Passes the failure to the caller: Open_Click shows it, and a failure during
                // construction leaves the constructor.
                throw ex;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
