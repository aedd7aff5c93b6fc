/*
 * A vanilla bond whose priced leg is the fixed leg held in BondLeg.
 */
namespace TalriTia.Trades
{
    public class FixBond : VanillaBond
    {
        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        public FixLeg BondLeg { get; set; }
    }
}
