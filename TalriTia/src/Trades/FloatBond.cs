/*
 * A vanilla bond whose priced leg is the funding leg held in BondLeg.
 */
namespace TalriTia.Trades
{
    public class FloatBond : VanillaBond
    {
        protected override Leg SetLeg()
        {
            return BondLeg;
        }
        public FundingLeg BondLeg { get; set; }
    }
}
