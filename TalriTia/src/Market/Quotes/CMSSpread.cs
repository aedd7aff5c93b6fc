/*
 * Spread index quote that adds no members to SpreadIndex.
 */
namespace TalriTia.Market.Quotes {
    public class CMSSpread : SpreadIndex {
        public CMSSpread() { }
    }
}
