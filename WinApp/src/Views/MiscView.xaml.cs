using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// The message is shown as given, with no formatting added.
        /// </summary>
        public AboutView(string msg)
        {
            InitializeComponent();
            msgBox.Text = msg;
        }
    }
}
