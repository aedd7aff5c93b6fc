namespace WinApp.Views
{
    using CustomUI;
    using TalriTia;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SwapCommonView : UserControl
    {
        public SwapCommonView()
        {
            // InitializeComponent creates tradeDateBox and maturityBox; both fields are null until
            // it runs. They show the trade's dates (the DataContext is the trade).
            InitializeComponent();
            tradeDateBox.Path = "TradeDate";
            maturityBox.Path = "Maturity";
        }
    }
}
