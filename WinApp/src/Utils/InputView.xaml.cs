/*
 * Prompt body that shows a caller-supplied label above a text box. The box takes focus on
 * creation, and its text is read back through Text.
 */
using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// Interaction logic for InputView.xaml
    /// </summary>
    public partial class InputView : UserControl
    {
        public InputView(string description = "")
        {
            InitializeComponent();
            fieldNameBox.Text = description;
            txtBox.Focus();
        }

        public string Text
        {
            get
            {
                return txtBox.Text;
            }
        }
    }
}
