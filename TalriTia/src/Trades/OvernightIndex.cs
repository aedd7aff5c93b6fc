/*
 * Loads and prices exactly like LiborIndex; it adds no members.
 */
namespace TalriTia.Trades
{
    public class OvernightIndex : LiborIndex
    {
        public OvernightIndex() { }
    }
}
