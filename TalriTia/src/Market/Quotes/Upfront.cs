/*
 * Credit quote that also carries a CreditSpread value.
 */
namespace TalriTia.Market.Quotes
{
    public class Upfront : CreditQuote
    {
        public double CreditSpread {get; set;}
    }
}
