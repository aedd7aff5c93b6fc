
/*
 * Base for convertible bond quotes: after the inherited Set runs, each subclass's SetLeg stores
 * the bond leg that Leg() returns, so Leg() is null until Set has been called.
 */
namespace TalriTia.Market.Quotes
{
    public abstract class ConvertibleBondQuote : Quote
    {
        public Date TradeDate {get; set;}
        public Date Maturity {get; set;}
        public double RecoveryRate {get; set;}
        public bool CouponOnDefault {get; set;}
        public Trades.ConvertibleClause Clauses {get; set;}
        protected Trades.Leg leg;

        protected abstract void SetLeg();
        
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            SetLeg();
        }

        public Trades.Leg Leg()
        {
            return leg;
        }

    }
}
