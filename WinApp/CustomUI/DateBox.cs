using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CustomUI
{
    /// <summary>
    /// A text box for a date property of its DataContext, by default "PricingDate" (other names
    /// through Path). The text is the date's ToString(); typed text is turned back into the
    /// property's type through that type's constructor from a string, and text it refuses marks
    /// the box invalid and leaves the property as it was.
    /// </summary>
    public class DateBox : TextBox
    {
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(DateBox),
                new PropertyMetadata("PricingDate", (d, e) => ((DateBox)d).Bind()));

        public DateBox()
        {
            MinWidth = 90;
            Bind();
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        private void Bind()
        {
            SetBinding(TextProperty, new Binding(Path)
            {
                Mode = BindingMode.TwoWay,
                Converter = new TextConverter(),
                ValidatesOnExceptions = true
            });
        }

        private class TextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value == null ? "" : value.ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (targetType == typeof(string) || targetType == typeof(object)) return value;
                try
                {
                    return Activator.CreateInstance(targetType, value);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
        }
    }
}
