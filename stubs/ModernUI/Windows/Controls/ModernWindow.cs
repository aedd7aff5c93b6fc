// Stand-in for FirstFloor.ModernUI's ModernWindow: a window that takes its colours and font size
// from the current appearance (see AppearanceManager); its look is in Themes/Generic.xaml.
using System.Windows;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        static ModernWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernWindow), new FrameworkPropertyMetadata(typeof(ModernWindow)));
        }
    }
}
