using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalriTia;
using TalriTia.Trades;

namespace WinApp.Views
{
    /// <summary>
    /// Editor of a discrete barrier clause. The schedule is generated from the BarrierSetter
    /// inputs: one date per fixing of the leg ("Leg1 fixing" mode) or one every Frequency after
    /// StartDate up to StartDate + Duration ("Free" mode).
    /// </summary>
    public partial class DiscreteBarrierView : UserControl
    {
        DiscreteBarrierClause clause;
        Leg leg;
        BarrierSetter setter = new BarrierSetter();

        public DiscreteBarrierView(DiscreteBarrierClause clause_, Leg leg_)
        {
            InitializeComponent();
            clause = clause_;
            leg = leg_;
            DataContext = clause;
            setterLayout.DataContext = setter;
            schedule.ItemsSource = clause.BarrierSchedule;
        }

        /// <summary>
        /// Replaces the whole schedule. Date i is monitored at date + MonitoringShift and redeemed
        /// at date + RedemptionShift, all included, at level Level + i × Step (100, 99, 98, ...
        /// with the defaults).
        /// </summary>
        private void Generate_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                List<Date> dates = new List<Date>();
                if (setter.Mode == "Free")
                {
                    Period freq = new Period(setter.Frequency);
                    Date end = setter.StartDate + new Period(setter.Duration);
                    for (Date d = setter.StartDate + freq; d <= end; d = d + freq)
                        dates.Add(d);
                }
                else
                {
                    foreach (CashFlow cf in leg.CashFlows())
                        dates.Add(cf.Fixing);
                }

                Period monShift = new Period(setter.MonitoringShift);
                Period redShift = new Period(setter.RedemptionShift);
                DiscreteBarrierMonitoring[] monitors = new DiscreteBarrierMonitoring[dates.Count];
                for (int i = 0; i < dates.Count; i++)
                {
                    monitors[i] = new DiscreteBarrierMonitoring
                    {
                        Include = true,
                        Monitoring = dates[i] + monShift,
                        Redemption = dates[i] + redShift,
                        Level = setter.Level + i * setter.Step
                    };
                }
                clause.BarrierSchedule = monitors;
                schedule.ItemsSource = clause.BarrierSchedule;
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
