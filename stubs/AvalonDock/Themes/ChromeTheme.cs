// Stand-in for the AvalonDock "Chrome" theme the application sets on its DockingManager: light,
// browser-like document tabs (Themes/Chrome.xaml).
using System;

namespace AvalonDock.Themes
{
    public class ChromeTheme : Xceed.Wpf.AvalonDock.Themes.Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri("/Xceed.Wpf.AvalonDock;component/Themes/Chrome.xaml", UriKind.Relative);
        }
    }
}
