/*
 * Single-counterparty editor built on ObjectView, following the same pattern as the CSA view but
 * calling CounterpartyFactory. The file also defines two one-way converters that map a bound value
 * to Visibility by comparing its string form with "Posted" or "CTD".
 */
using TalriTia.Market;
using TalriTia;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WinApp.Utils;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for CounterpartyView.xaml
    /// </summary>
    public partial class CounterpartyView : ObjectView
    {
        /// <summary>
        /// Typed copy of the base model, set in OpenObject and read by SaveObject, so saving needs
        /// a prior open.
        /// </summary>
        Counterparty thisModel;

        public CounterpartyView()
        {
            InitializeComponent();

            this.factory = new CounterpartyViewFactory();
            this.tag = "Standard";
            this.modelType = "counterparty";
            this.objectCategory = ObjectCategory.Counterparties;
            this.title = "Counterparty";
            this.displayType = "Counterparty";
        }
                
        protected override void SaveObject(string id)
        {
            CounterpartyFactory.Create(this.thisModel, WinDb.ConfigDb);
            // Called only after Create returns, so a failed database write leaves the
            // ObjectFactory entry in place.
            ObjectFactory<Counterparty>.Remove(id);
        }
               
        protected override void OpenObject(string id)
        {
            model = CounterpartyFactory.Get(id, WinDb.ConfigDb, true);
            thisModel = (Counterparty)model;
            this.definitionLayout.DataContext = this.model;
        }

        protected override void RemoveObject(string id)
        {
            ObjectFactory<Counterparty>.Remove(id);
        }

    }

    /// <summary>
    /// Shows an element only when the bound value's text is exactly "Posted". A null value throws
    /// in Convert.
    /// </summary>
    internal class PostedConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value.ToString() == "Posted" ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back to the source is not supported, so any binding that uses this converter
            // must be one-way.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Same as PostedConverter, but the match is exactly "CTD".
    /// </summary>
    internal class CTDConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value.ToString() == "CTD" ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
