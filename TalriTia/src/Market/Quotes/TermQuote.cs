/*
 * Quote whose expiry is a Period term, written as a string and parsed back from one by SetExpiry.
 */
namespace TalriTia.Market.Quotes {
    public abstract class TermQuote : InterestRateQuote {
        protected TermQuote() { }
        public Period Term { get; set; }

        public override string Expiry() {
            return Term.ToString();
        }
        public override void SetExpiry(string expiry) {
            Term = new Period(expiry);
        }
    }
}
