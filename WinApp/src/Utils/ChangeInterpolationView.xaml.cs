/*
 * Small dialog body whose only output is the text of typeBox, read back through Text after the
 * user picks an interpolation type.
 */
using System.Windows;
using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// Interaction logic for ChangeInterpolationView.xaml
    /// </summary>
    public partial class ChangeInterpolationView : UserControl
    {
        public ChangeInterpolationView()
        {
            InitializeComponent();
        }

        public string Text
        {
            get
            {
                return typeBox.Text;
            }
        }
    }
}
