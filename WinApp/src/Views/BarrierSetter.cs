/*
 * Holds a set of default parameter values and two converters that turn a mode value into a
 * visibility. The converters are exact opposites: if both are bound to the same mode, exactly one
 * of the two target elements shows, and that one is the Free-only element when the mode is "Free".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.AvalonDock.Layout;
using TalriTia;
using TalriTia.Trades;

namespace WinApp.Views
{
    internal class BarrierSetter
    {
        /// <summary>
        /// Period-like values such as "20Y", "1Y", "-10D" and "10D" are kept as plain strings here
        /// and are neither parsed nor checked in this class. The start date comes from
        /// App.SystemDate at construction time.
        /// </summary>
        public BarrierSetter()
        {
            StartDate = new Date((DateTime)App.SystemDate);
            Duration = "20Y";
            Frequency = "1Y";
            Level = 100;
            Step = -1;
            MonitoringShift = "-10D";
            RedemptionShift = "10D";
            Mode = "Leg1 fixing";
        }
        public Date StartDate { get; set; }
        public string MonitoringShift { get; set; }
        public string RedemptionShift { get; set; }
        public string Duration { get; set; }
        public string Frequency { get; set; }
        public double Level { get; set; }
        public double Step { get; set; }
        public string Mode { get; set; }
    }
    internal class ModeFreeToCollapsedConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The mode is matched by exact, case-sensitive string equality against "Free". A null
        /// value throws on ToString.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value.ToString() == "Free" ? Visibility.Collapsed : Visibility.Visible);
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new System.NotSupportedException();
        }
    }
    /// <summary>
    /// Mirror of ModeFreeToCollapsedConverter: it shows the element only in "Free" mode.
    /// </summary>
    internal class ModeFreeToVisibleConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value.ToString() == "Free" ? Visibility.Visible : Visibility.Collapsed);
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
