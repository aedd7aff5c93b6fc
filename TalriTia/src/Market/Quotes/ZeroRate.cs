/*
 * Zero rate quote keyed by a maturity date, used as its expiry string and parsed from one.
 */
namespace TalriTia.Market.Quotes {
    public class ZeroRate : InterestRateQuote {
        public ZeroRate() { }

        public Date Maturity { get; set; }

        public override string Expiry() {
            return Maturity.ToString();
        }
        public override void SetExpiry(string expiry) {
            Maturity = new Date(expiry);
        }
    }
}
