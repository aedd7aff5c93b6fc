/*
 * Shows a list of object descriptions and lets the user pick one or type a new ID, exposing the
 * choice through ID. Double-clicking the list or pressing Return in it sets the hosting
 * ModernDialog's result to OK.
 */
using TalriTia;
using FirstFloor.ModernUI.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace WinApp.Views {
    public partial class NewOrListObjectView : UserControl {
        public NewOrListObjectView(ObjectDescription[] list) {
            InitializeComponent();
            resultBox.ItemsSource = list;
        }

        public string ID {
            get {
                // IsChecked is a nullable bool, so an unset radio state counts as not checked and
                // falls through to the typed ID.
                if(radioExisting.IsChecked == true)
                    return ((ObjectDescription)resultBox.SelectedItem).ID;
                else
                    return newIDBox.Text;
            }
        }

        private void resultBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            Return();
        }

        private void resultBox_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Return) {
                Return();
            }
        }

        private void Return() {
            // Does nothing unless the view's direct parent is a ModernDialog.
            if(this.Parent is ModernDialog) {
                ModernDialog modern = (ModernDialog)this.Parent;
                modern.SetMessageBoxResult(MessageBoxResult.OK);
                modern.DialogResult = true;
            }
        }
    }
}
