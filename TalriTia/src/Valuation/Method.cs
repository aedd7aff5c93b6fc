/*
 * Base for valuation methods; each calculation throws unless a subclass overrides it.
 */
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    public abstract class Method : ObjectType
    {
        public virtual SwapPricingReport CalculateSwap(Date pricingDate, Date settlDate, Swap swap)
        {
            throw new System.Exception("Swap calculation not supported");
        }

        public virtual BondPricingReport CalculateBond(Date pricingDate, Date settlDate, Bond bond)
        {
            throw new System.Exception("Bond calculation not supported");
        }
    }
}
