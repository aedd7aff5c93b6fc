/*
 * Shows an array of object descriptions to choose from. A double-click or the Return key closes
 * the hosting ModernDialog with an OK result, and the caller then reads ID from the current
 * selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FirstFloor.ModernUI.Windows.Controls;

using TalriTia;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for ListObjectView.xaml
    /// </summary>
    public partial class ListObjectView : UserControl
    {
        public ListObjectView(ObjectDescription[] list)
        {
            InitializeComponent();

            resultBox.ItemsSource = list;
        }

        public string ID
        {
            get
            {
                // Assumes an item is selected: with none, SelectedItem is null and this line
                // throws.
                return ((ObjectDescription)resultBox.SelectedItem).ID;
            }
        }

        private void resultBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Return();
        }

        private void resultBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                Return();
        }

        private void Return()
        {
            // If the control's direct parent is not a ModernDialog, nothing happens and the
            // gesture is ignored.
            if (Parent is ModernDialog)
            {
                ModernDialog dialog = (ModernDialog)Parent;
                dialog.SetMessageBoxResult(MessageBoxResult.OK);
                dialog.DialogResult = true;
            }
        }
    }
}
