/*
 * Start page control that shows the application version number after loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WinApp.Views
{
    public partial class StartPageView : UserControl
    {
        public StartPageView()
        {
            InitializeComponent();
            version.Text = App.VersionNumber;
        }
    }
}
