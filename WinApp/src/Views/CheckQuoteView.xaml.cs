/*
 * Looks up a single market quote. A QuoteLoader holding an ID and a date is bound to the view, and
 * each key event asks the market database for the quote at that ID and date. The value is shown on
 * success; on failure the value is reset to 0 and the output shows the error message.
 */
using TalriTia;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for CheckQuoteView.xaml
    /// </summary>
    public partial class CheckQuoteView : UserControl
    {
        QuoteLoader model;

        public CheckQuoteView()
        {
            InitializeComponent();

            model = new QuoteLoader()
            {
                ID = "Enter ID",
                Value = 0,
                Date = new Date((DateTime)App.SystemDate),
            };
            

            this.DataContext = model;
        }

        private void SearchChanged_Handler(object sender, KeyEventArgs e)
        {
            try
            {
                Double quote = WinDb.MarketDb.GetQuote(model.ID, model.Date);
                model.Value = quote;
                output.Text = model.Value.ToString();
            }
            catch (Exception ex)
            {
                // Resetting to 0 keeps a failed lookup from leaving the previous quote in the
                // model.
                model.Value = 0;
                output.Text = ex.Message;
            }
        }
    }
}
