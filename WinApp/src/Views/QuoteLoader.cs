/*
 * Holds one quote as an ID, a date and a value, with no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

using FirstFloor.ModernUI.Windows.Controls;

using TalriTia;

namespace WinApp.Views
{
    public class QuoteLoader
    {
        public string ID { get; set; }
        public Date Date { get; set; }
        public double Value { get; set; }
    }
}
