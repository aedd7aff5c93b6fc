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
            // it runs.
            InitializeComponent();
        }
    }
}
