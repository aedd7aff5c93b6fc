using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CustomUI
{
    /// <summary>
    /// true shows the element; false (or no value) hides it and keeps its space.
    /// </summary>
    public class FalseToHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }

    /// <summary>
    /// true shows the element; false (or no value) collapses it.
    /// </summary>
    public class FalseToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }

    /// <summary>
    /// Shows a number with 4 decimals (other values as their text); typed text that reads as a
    /// number goes back as a double, other text goes back unchanged.
    /// </summary>
    public class D4ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double) return ((double)value).ToString("F4", culture);
            return value == null ? "" : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double x;
            if (double.TryParse(value as string, NumberStyles.Float, culture, out x)) return x;
            return value;
        }
    }
}
