/*
 * Bond quote keyed by a maturity date, which is its expiry string and is parsed back from one.
 */
namespace TalriTia.Market.Quotes {
    public class BondQuote : InterestRateQuote {
        public BondQuote() { }

        public Date Maturity { get; set; }

        public override string Expiry() {
            return Maturity.ToString();
        }
        public override void SetExpiry(string expiry) {
            Maturity = new Date(expiry);
        }
    }
}
