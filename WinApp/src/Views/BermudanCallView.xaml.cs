using System;
using System.Windows;
using System.Windows.Controls;
using TalriTia.Trades;

namespace WinApp.Views
{
    /// <summary>
    /// Editor of the Bermudan call clause of an exotic bond or swap: the caller side and the call
    /// dates.
    /// </summary>
    public partial class BermudanCallView : UserControl
    {
        BermudanClause clause;

        public BermudanCallView(Trade trade)
        {
            InitializeComponent();
            // Throws InvalidCastException for a trade that is neither an exotic bond nor swap.
            clause = trade is ExoticBond ? ((ExoticBond)trade).BermudanCall : ((ExoticSwap)trade).BermudanCall;
            DataContext = clause;
            schedule.ItemsSource = clause.BermudanSchedule;
        }

        /// <summary>
        /// Tag is "Above", "Below" or "End": where the new, included call date goes.
        /// </summary>
        private void AddDate_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                string where = ((Control)sender).Tag.ToString();
                clause.BermudanSchedule = schedule.AddItem<BermudanMonitoring>(new BermudanMonitoring { Include = true }, clause.BermudanSchedule, where);
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void RemoveDate_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                clause.BermudanSchedule = schedule.RemoveItem<BermudanMonitoring>(clause.BermudanSchedule);
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }
    }
}
