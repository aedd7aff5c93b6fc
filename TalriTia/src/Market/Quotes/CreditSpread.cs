
/*
 * A credit quote that adds nothing to CreditQuote beyond its own type.
 */
namespace TalriTia.Market.Quotes
{
    public class CreditSpread : CreditQuote {}
}
