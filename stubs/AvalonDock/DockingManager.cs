// Stand-in for Xceed AvalonDock's DockingManager: shows its Layout (a LayoutRoot) with each
// LayoutDocumentPane as a tab control whose tabs are the pane's documents, kept in step with the
// pane's children (added, removed, selected, closed with the tab's × button), styled by Theme.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private LayoutRoot layout;
        private Theme theme;
        private ResourceDictionary themeResources;

        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                if (IsInitialized) Show();
            }
        }

        /// <summary>
        /// Setting a theme replaces the previous theme's styles with the new one's.
        /// </summary>
        public Theme Theme
        {
            get { return theme; }
            set
            {
                if (themeResources != null)
                {
                    Resources.MergedDictionaries.Remove(themeResources);
                    themeResources = null;
                }
                theme = value;
                if (theme != null)
                {
                    themeResources = new ResourceDictionary { Source = theme.GetResourceUri() };
                    Resources.MergedDictionaries.Add(themeResources);
                }
            }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            Show();
        }

        private void Show()
        {
            Content = layout != null && layout.RootPanel != null ? PanelView(layout.RootPanel) : null;
        }

        private UIElement PanelView(LayoutPanel panel)
        {
            // Here a panel's children always sit side by side in one row of equal cells, whatever
            // the panel's orientation or sizes. AvalonDock arranges a LayoutPanel's children along
            // its Orientation and sizes them with splitters.
            UniformGrid grid = new UniformGrid { Rows = 1 };
            foreach (LayoutElement child in panel.Children)
            {
                // Only nested panels and document panes are shown in this stub. Other children,
                // such as anchorable panes, are skipped, whereas AvalonDock displays them.
                if (child is LayoutPanel)
                {
                    grid.Children.Add(PanelView((LayoutPanel)child));
                }
                else if (child is LayoutDocumentPane)
                {
                    grid.Children.Add(PaneView((LayoutDocumentPane)child));
                }
            }
            return grid;
        }

        private TabControl PaneView(LayoutDocumentPane pane)
        {
            TabControl tabs = new TabControl();
            tabs.SetResourceReference(StyleProperty, "DocumentPaneStyle");
            foreach (LayoutContent document in pane.Children)
            {
                tabs.Items.Add(Tab(document));
            }
            pane.Children.CollectionChanged += (sender, e) => OnPaneChanged(tabs, pane, e);
            return tabs;
        }

        private void OnPaneChanged(TabControl tabs, LayoutDocumentPane pane, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        tabs.Items.Insert(e.NewStartingIndex + i, Tab((LayoutContent)e.NewItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveTab(tabs, e.OldStartingIndex);
                    }
                    break;
                default:
                    while (tabs.Items.Count > 0) RemoveTab(tabs, 0);
                    foreach (LayoutContent document in pane.Children)
                    {
                        tabs.Items.Add(Tab(document));
                    }
                    break;
            }
        }

        private static void RemoveTab(TabControl tabs, int index)
        {
            TabItem tab = (TabItem)tabs.Items[index];
            BindingOperations.ClearAllBindings(tab);
            tabs.Items.RemoveAt(index);
        }

        private static TabItem Tab(LayoutContent document)
        {
            TextBlock title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = document });

            Button close = new Button
            {
                Content = "\u00D7",
                ToolTip = "Close",
                Padding = new Thickness(4, 0, 4, 0),
                Margin = new Thickness(6, 0, 0, 0),
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Focusable = false
            };
            close.Click += (sender, e) => document.Close();

            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(close);

            TabItem tab = new TabItem { Header = header };
            tab.SetResourceReference(StyleProperty, "DocumentTabStyle");
            tab.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = document });
            tab.SetBinding(TabItem.IsSelectedProperty, new Binding("IsSelected") { Source = document, Mode = BindingMode.TwoWay });
            return tab;
        }
    }
}
