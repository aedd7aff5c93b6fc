using System;
using System.Windows.Controls;
using TalriTia;

namespace WinApp.Views
{
    /// <summary>
    /// Entry of one quote to upload: ID, date (the system date at first) and value.
    /// </summary>
    public partial class LoadQuotesView : UserControl
    {
        public LoadQuotesView()
        {
            InitializeComponent();
            Quote = new QuoteLoader() { Date = new Date((DateTime)App.SystemDate) };
            DataContext = Quote;
        }

        public QuoteLoader Quote { get; private set; }
    }
}
