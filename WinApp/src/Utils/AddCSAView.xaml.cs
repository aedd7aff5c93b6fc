/*
 * Dialog body for adding a CSA: it exposes whatever text its two choosers, csaChooser and
 * curveChooser, currently hold as read-only strings for the caller to collect.
 */
using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// Interaction logic for AddCSAView.xaml
    /// </summary>
    public partial class AddCSAView : UserControl
    {
        public AddCSAView()
        {
            InitializeComponent();
        }

        public string CSA
        {
            get
            {
                return csaChooser.Text;
            }
        }

        public string Curve
        {
            get
            {
                return curveChooser.Text;
            }
        }
    }
}
