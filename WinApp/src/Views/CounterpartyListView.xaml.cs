/*
 * Lists every counterparty in the config database. Load calls List, which fetches each described
 * counterparty one by one. A fetch that fails becomes a BiLateral placeholder row whose fields
 * read "N/A" and whose description holds the error, so one bad record does not stop the listing.
 * From the selected row the user can open the counterparty, or open a portfolio built from its
 * trades. Until Load runs the array is null, so the open handlers fail and show the error.
 */
using CustomUI;
using TalriTia;
using TalriTia.Market;
using TalriTia.Trades;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinApp.Views;

namespace WinApp.Views
{
    public partial class CounterpartyListView : UserControl
    {
        /// <summary>
        /// Bound as the grid's ItemsSource, so the selected row index is used directly as an index
        /// into this array.
        /// </summary>
        private Counterparty[] model;
        public CounterpartyListView()
        {
            InitializeComponent();
        }

        private void OpenTrade_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Int32 curIndex = DataGridHelper.SelectedRowIndex(resultGrid);
                String cptyID = model[curIndex].ID;
                // Asks the config database for the trade inventory, passing the selected
                // counterparty's ID.
                TradeInventory myInv = TradeFactory.Inventory(WinDb.ConfigDb, "", "", cptyID, false);
                // The portfolio is named after the counterparty ID, and its currency is set to
                // USD.
                Portfolio myPortfolio = new Portfolio() { ID = cptyID, Type = "Portfolio", DisplayType = "Portfolio", Currency = "USD" };
                TradeInventoryItem[] myInvList = myInv.TradeList;
                Int32 count = myInvList.Length;
                PortfolioItem[] myPortfolioList = new PortfolioItem[count];

                // One PortfolioItem per inventory trade, carrying only the trade ID. An empty
                // inventory gives an empty portfolio.
                for (int i = 0; i < count; i++)
                {
                    myPortfolioList[i] = new PortfolioItem() { ID = myInvList[i].ID };
                }

                myPortfolio.TradeIDList = myPortfolioList;
                App.GetMainWindow().OpenPortfolio(myPortfolio);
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

        private void OpenCpty_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                Int32 curIndex = DataGridHelper.SelectedRowIndex(resultGrid);
                String cptyID = model[curIndex].ID;
                App.GetMainWindow().OpenCounterparty(cptyID);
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

        private void Load_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                List();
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

        private void List()
        {
            DataBase myDb = WinDb.ConfigDb;
            TalriTia.ObjectDescription[] myList = myDb.ListObjects(ObjectCategory.Counterparties, null);
            Int32 count = myList.Length;
            model = new Counterparty[count];

            for (int i = 0; i < count; i++)
            {
                String id = myList[i].ID;
                Counterparty retrievedCpty = null;

                // Each counterparty gets its own try block, so a failure replaces only that row.
                try
                {
                    retrievedCpty = CounterpartyFactory.Get(id, myDb, true);
                }
                catch (Exception ex)
                {
                    String na = "N/A";
                    retrievedCpty = new BiLateralCounterparty()
                    {
                        ID = id,
                        Currency = na,
                        Threshold = 0,
                        MTA = 0,
                        Posting = false,
                        PostedCurrency = na,
                        MethodType = na,
                        PostedCSAID = na,
                        CTDCSAID = na,
                        ElligibleCollaterals = na,
                    };
                    // Putting the error text in Description makes the cause visible on the
                    // placeholder row.
                    retrievedCpty.Description = ex.Message;
                }

                model[i] = retrievedCpty;
            }

            // The grid is rebound to the new array on each load.
            resultGrid.ItemsSource = model;
        }
    }
}
