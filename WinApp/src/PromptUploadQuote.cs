using WinApp.Views;

namespace WinApp
{
    public static partial class Prompt
    {
        /// <summary>
        /// Asks for one quote (ID, date, value) and writes it to the market database, replacing
        /// the value already stored for that date.
        /// </summary>
        public static void UploadQuote()
        {
            LoadQuotesView view = new LoadQuotesView();
            if (OKCancel("Upload quote", view))
            {
                QuoteLoader quote = view.Quote;
                WinDb.MarketDb.AddQuote(quote.ID, quote.Date, quote.Value);
                Success("Quote " + quote.ID + " uploaded on " + quote.Date.ToString());
            }
        }
    }
}
