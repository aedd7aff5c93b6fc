/*
 * Save-as prompt that prefills the ID box with a default and returns its text through ID.
 */
using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// Interaction logic for SaveAsView.xaml
    /// </summary>
    public partial class SaveAsView : UserControl
    {
        public SaveAsView(string dflt = "")
        {
            InitializeComponent();
            idBox.Text = dflt;
            idBox.Focus();
            // Placing the caret after the prefilled text makes typing extend the default instead
            // of starting in front of it.
            idBox.CaretIndex = idBox.Text.Length;
        }

        public string ID
        {
            get
            {
                return idBox.Text;
            }
        }
    }
}
