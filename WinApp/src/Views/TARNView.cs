/*
 * Editor for a TARN clause attached to a leg. The grid shows the clause's monitoring schedule.
 * Generate replaces that schedule with one included entry per leg cash flow, taking each cash
 * flow's fixing as the determination.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalriTia.Trades;
using CustomUI;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for TARN.xaml
    /// </summary>
    public partial class TARNView : UserControl
    {
        TARNClause clause;
        Leg leg;


        public TARNView(TARNClause clause_, Leg leg_)
        {
            InitializeComponent();
            clause = clause_;
            leg = leg_;
            // Bindings in the control resolve against the clause.
            DataContext = clause;
            schedule.ItemsSource = clause.TARNSchedule;

        }
       
        private void Generate_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // For example, a leg with 4 cash flows yields 4 entries, all with Include set to
                // true. Any earlier schedule and its edits are discarded.
                CashFlow[] cfs = leg.CashFlows();
                int n = cfs.Length;
                TARNMonitoring[] monitors = new TARNMonitoring[n];
                for (int i = 0; i < n; i++)
                {
                    monitors[i] = new TARNMonitoring();
                    monitors[i].Include = true;
                    monitors[i].Determination = cfs[i].Fixing;
                }
                clause.TARNSchedule = monitors;
                // The grid must be pointed at the new array, since it was still showing the
                // replaced one.
                schedule.ItemsSource = clause.TARNSchedule;
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
