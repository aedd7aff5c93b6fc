/*
 * Abstract bond that, after the bond setup, sets the discount curve again from currency and
 * counterparty.
 */
namespace TalriTia
{
   using Maths;

   namespace Trades
   {
      public abstract class DiscountedBond : Bond
      {
         public override void Set(DataBase db, bool unique)
         {
            base.Set(db, unique);
            discCurve = db.DiscountCurve(Currency, cpty);
         }
         public string DiscCurveID { get; set; }
      }
   }
}
