
/*
 * Equity spot quote carrying flat repo and dividend rates plus a list of dividends, each with
 * announcement and payment dates and an amount.
 */
namespace TalriTia.Market.Quotes
{
    public class SpotEquity : Quote
    {
        public double RepoRate {get; set;}
        public double DividendRate {get; set;}
        public DividendFlow[] DividendSchedule {get; set;}
    }

    public class DividendFlow
    {
        public Date Announcement {get; set;}
        public Date Payment {get; set;}
        public double Value {get; set;}
        public DividendFlow() {}
    }
}
