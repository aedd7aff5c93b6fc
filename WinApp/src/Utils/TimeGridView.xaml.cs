using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// Interaction logic for TimeGridView.xaml
    /// </summary>
    public partial class TimeGridView : UserControl
    {
        /// <summary>
        /// All content comes from the XAML. There is no code-behind state.
        /// </summary>
        public TimeGridView()
        {
            InitializeComponent();
        }
    }
}
