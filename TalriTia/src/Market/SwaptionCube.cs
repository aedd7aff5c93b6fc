/*
 * A swaption volatility type that adds nothing to VolatilityCube.
 */
using TalriTia.Market.Quotes;

namespace TalriTia.Market
{
    public class SwaptionCube : VolatilityCube
    {
    }
}
