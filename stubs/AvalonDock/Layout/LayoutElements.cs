// Stand-in for Xceed AvalonDock's layout model: LayoutRoot holds a LayoutPanel, whose children
// are LayoutDocumentPanes holding LayoutDocuments. DockingManager turns it into tabs.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutElement : DependencyObject
    {
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        public LayoutPanel RootPanel { get; set; }
    }

    [ContentProperty("Children")]
    public class LayoutPanel : LayoutElement
    {
        private readonly ObservableCollection<LayoutElement> children = new ObservableCollection<LayoutElement>();

        public ObservableCollection<LayoutElement> Children
        {
            get { return children; }
        }
    }

    /// <summary>
    /// A group of documents shown as tabs. ChildrenCollectionChanged is raised after every
    /// addition or removal of a document.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutDocumentPane : LayoutElement
    {
        private readonly ObservableCollection<LayoutContent> children = new ObservableCollection<LayoutContent>();

        public LayoutDocumentPane()
        {
            children.CollectionChanged += OnChildrenChanged;
        }

        public event EventHandler ChildrenCollectionChanged;

        public ObservableCollection<LayoutContent> Children
        {
            get { return children; }
        }

        public int ChildrenCount
        {
            get { return children.Count; }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LayoutContent content in e.NewItems)
                {
                    content.Parent = this;
                }
            }
            if (e.OldItems != null)
            {
                foreach (LayoutContent content in e.OldItems)
                {
                    if (content.Parent == this) content.Parent = null;
                }
            }
            ChildrenCollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class LayoutContent : LayoutElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(LayoutContent));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(LayoutContent));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(LayoutContent));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// In this stub Parent is the document pane and is set only by that pane's collection
        /// handler, whereas in AvalonDock it is declared as an ILayoutContainer.
        /// </summary>
        public LayoutDocumentPane Parent { get; internal set; }

        /// <summary>
        /// Removes this document from its pane, which closes its tab.
        /// </summary>
        public void Close()
        {
            // Close here only takes the document out of its pane and raises no Closed event,
            // whereas AvalonDock's LayoutContent.Close raises Closed after removing it.
            if (Parent != null)
            {
                Parent.Children.Remove(this);
            }
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }
}
