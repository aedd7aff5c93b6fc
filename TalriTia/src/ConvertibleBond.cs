/*
 * Abstract convertible bond that adds a market quote, recovery rate, coupon-on-default setting and
 * clause set to the bond base. Set extends the bond setup by loading the quote, and the trade
 * accepts the Default PDE model and the Null analytic model.
 */
using System;

namespace TalriTia
{
   using Maths;

   namespace Trades
   {
      public abstract class ConvertibleBond : Bond
      {
          //  Attributes
          //      Core attributes
          private TalriTia.Market.Quotes.ConvertibleBondQuote quote;
            public string CBQuoteID { get; set; }
            public double RecoveryRate { get; set; }
            public string CouponOnDefault { get; set; }
            public ConvertibleClause Clauses { get; set; }
          //  Core methods
          public override void Set(DataBase db, bool unique)
          {
              base.Set(db, unique);
              // The quote is found by CBQuoteID and cast, so an ID naming another quote type fails
              // with a cast exception.
              quote = (TalriTia.Market.Quotes.ConvertibleBondQuote)TalriTia.Market.Quotes.QuoteFactory.Get(CBQuoteID, db, unique);
          }

            protected override void SetAcceptableMethodsAndModels()
            {
                tradeType = "Convertible bonds";
                PDEModels = new string[] { "Default" };
                AnalyticModels = new string[] { "Null" };
            }
            //  Inquiry methods
            public double BondFloor()
            {
               throw new System.NotImplementedException("BondFloor");
            }
            public double RecallPrice()
            {
               throw new System.NotImplementedException("RecallPrice");
            }
            public TalriTia.Market.Quotes.ConvertibleBondQuote Quote()
            {
                return quote;
            }
        }
    }
}
