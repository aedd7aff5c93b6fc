/*
 * Convertible bond whose leg is the fixed BondLeg property, which must be assigned before Set.
 */
namespace TalriTia
{
   namespace Trades
   {
      public class ConvertibleFixBond : ConvertibleBond
      {
         protected override Leg SetLeg()
         {
            return BondLeg;
         }
            public FixLeg BondLeg { get; set; }
      }
   }
}
