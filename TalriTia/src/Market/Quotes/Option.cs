/*
 * Option quote with expiry period, strike type, strike value and ATM option ID.
 */
namespace TalriTia.Market.Quotes {
    public class Option : Quote {
        public Option(){}
        public Period Expiry { get; set; }
        public string StrikeType { get; set; }
        public double StrikeValue { get; set; }
        public string ATMOptionID { get; set; }
    }
}
