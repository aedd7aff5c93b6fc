/*
 * Pricing report type for bonds; both constructors defer to LegPricingReport, passing leg name and
 * dates.
 */
namespace TalriTia
{
   namespace Trades
   {
      public class BondPricingReport : LegPricingReport
      {
         public BondPricingReport()
         {
         }

         public BondPricingReport(
            string legName,
            Date pricingDate,
            Date settlDate) : base(legName, pricingDate, settlDate) { }
      }
   }
}
