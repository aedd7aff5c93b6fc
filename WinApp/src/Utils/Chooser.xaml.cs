using System;
using System.Windows;
using System.Windows.Controls;

namespace WinApp.Utils
{
    /// <summary>
    /// An object ID field: typed in, or picked from the database objects of Category with the
    /// button.
    /// </summary>
    public partial class Chooser : UserControl
    {
        /// <summary>
        /// As in Folder, the inner content binds to this control, while a DataContext set from
        /// outside still applies to the Chooser element.
        /// </summary>
        public Chooser()
        {
            InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// The database category listed by the button, e.g. "Curves" or "Quotes".
        /// </summary>
        public string Category { get; set; } = "Indexes";

        /// <summary>
        /// A cancelled selection leaves the ID unchanged.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string id;
                if (ObjectLoader.Select(Category, out id, null, false))
                {
                    Text = id;
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not select object\n" + ex.Message);
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(Chooser),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
