/*
 * FX forward quote tied to a spot FX quote: Set fetches the spot quote, reuses its calendar and
 * currency, and records whether the quote is given in swap points or as a full forward.
 */
using System;
namespace TalriTia.Market.Quotes {
    public class ForwardFX : InterestRateQuote {
        SpotFX spotQuote;
        Calendar calendar;
        bool bySwapPoints;

        public ForwardFX() { }
        public string SpotID { get; set; }
        public string Term { get; set; }
        public string QuoteType { get; set; }  // QuoteType is SwapPoints/Forward

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            // The spot quote comes through QuoteFactory, so with unique set it is shared with
            // other users of the same ID.
            spotQuote = (SpotFX)QuoteFactory.Get(SpotID, db, unique);
            calendar = spotQuote.GetCalendar();
            // QuoteType must be exactly SwapPoints or Forward, matched case-sensitively; anything
            // else, including null, throws.
            if (QuoteType == "SwapPoints") {
                bySwapPoints = true;
            } else if (QuoteType == "Forward") {
                bySwapPoints = false;
            } else {
                throw new Exception("Invalid forward type. Accepting SwapPoints/Full, selected: " + QuoteType);
            }
            // The currency of this quote is the currency of the spot quote
            Currency = spotQuote.Currency;
        }
        public SpotFX SpotQuote() { return spotQuote; }
        public override string Expiry() { return Term; }
        public override void SetExpiry(string expiry) { Term = expiry; }
        public Calendar GetCalendar() { return calendar; }
        public bool BySwapPoints() { return bySwapPoints; }
    }
}
