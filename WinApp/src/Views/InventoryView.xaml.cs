/*
 * Loads the trade inventory for the three filter boxes, shows it in a grid and keeps the array.
 * Opening a trade takes the grid's selected row index as an index into that array and passes the
 * trade ID to the main window. Errors from either step are shown by Prompt.Error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CustomUI;
using TalriTia.Trades;

namespace WinApp.Views
{
    /// <summary>
    /// Lists the trades of the static database, filtered by display type, book and counterparty
    /// (an empty box matches all), and opens the selected one.
    /// </summary>
    public partial class InventoryView : UserControl
    {
        /// <summary>
        /// Set on each load. Until the first load it is null, and opening a trade then fails into
        /// Prompt.Error.
        /// </summary>
        private TradeInventoryItem[] model;

        public InventoryView()
        {
            InitializeComponent();
        }

        private void Load_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The box texts are passed unchanged.
                TradeInventory inv = TradeFactory.Inventory(WinDb.ConfigDb, typeBox.Text, bookBox.Text, cptyBox.Text);
                model = inv.TradeList;
                resultGrid.ItemsSource = model;
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                // The cursor is reset in finally, so a failed load does not leave the wait cursor
                // on.
                Mouse.OverrideCursor = null;
            }
        }

        private void OpenTrade_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                int row = DataGridHelper.SelectedRowIndex(resultGrid);
                App.GetMainWindow().OpenTrade(model[row].ID);
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }
    }
}
