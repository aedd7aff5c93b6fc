// Stand-in for Xceed AvalonDock's Theme: a resource dictionary of styles that DockingManager
// merges into its resources (keys "DocumentPaneStyle" for the tab control, "DocumentTabStyle"
// for each tab).
using System;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public abstract class Theme
    {
        public abstract Uri GetResourceUri();
    }
}
