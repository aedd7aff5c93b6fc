using TalriTia;

namespace WinApp
{
    /// <summary>
    /// The dates a view prices on, bound to its date boxes: both start at the session's system
    /// date.
    /// </summary>
    public class PricingSchedule
    {
        public PricingSchedule()
        {
            PricingDate = App.SystemDate;
            SettlDate = App.SystemDate;
        }

        public Date PricingDate { get; set; }

        public Date SettlDate { get; set; }
    }
}
