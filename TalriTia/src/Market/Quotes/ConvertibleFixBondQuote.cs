/*
 * Exposes the deserialized fixed-rate BondLeg as the quote's leg when Set runs.
 */
using TalriTia.Trades;

namespace TalriTia.Market.Quotes
{
    public class ConvertibleFixBondQuote : ConvertibleBondQuote
    {
        public FixLeg BondLeg {get; set;}

        protected override void SetLeg() 
        {
            leg = BondLeg;
        }

    }
}
