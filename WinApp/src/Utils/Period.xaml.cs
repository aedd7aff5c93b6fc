/*
 * Period entry control whose value lives in the Text dependency property. Setting the inner
 * content's DataContext to the control itself lets the XAML bind to Text, and writes made through
 * the Text setter also raise PropertyChanged.
 */
using CustomUI;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;

namespace WinApp.Utils
{
    /// <summary>
    /// Interaction logic for Period.xaml
    /// </summary>
    public partial class Period : UserControl
    {
        public Period()
        {
            InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// Registered with null metadata, so Text starts as null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(Period), null);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// p defaults to the calling member's name, so calls from the Text setter report "Text".
        /// </summary>
        private void SetValueDp(DependencyProperty property, object value, [CallerMemberName] string p = null)
        {
            SetValue(property, value);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValueDp(TextProperty, value);
            }
        }
    }
}
