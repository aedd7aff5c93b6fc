/*
 * Base interest rate quote with an expiry read and set as a string.
 */
namespace TalriTia.Market.Quotes {
    public abstract class InterestRateQuote : Quote {
        protected InterestRateQuote() { }

        public abstract string Expiry();

        public abstract void SetExpiry(string expiry);
    }
}
