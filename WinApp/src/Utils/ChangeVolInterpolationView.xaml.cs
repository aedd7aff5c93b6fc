using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// Picks the zero-surface type that replaces the interpolation of every implied volatility.
    /// </summary>
    public partial class ChangeVolInterpolationView : UserControl
    {
        public ChangeVolInterpolationView()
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
