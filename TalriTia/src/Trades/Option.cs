
/*
 * Base for single-strike options: Set fixes the trade side as +1 for BUY and -1 otherwise.
 * CalculateOnly runs the calculator a subclass assigns, then keeps its report.
 */
namespace TalriTia.Trades
{
    public abstract class Option : Trade
    {
        protected OptionCalculator calculator;

        protected double tradeSide;

        protected bool isCall;

        public Date Expiry { get; set; }

        public string Side { get; set; }

        public string OptionType { get; set; }

        public double Strike { get; set; }

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // Side is compared case-insensitively; a null Side throws here.
            this.tradeSide = Side.ToUpper() == "BUY" ? 1 : -1;
        }

        protected override void CalculateOnly(Date pricingDate, Date settlDate)
        {
            calculator.Calculate(this, pricingDate, settlDate);
            this.pricingReport = calculator.PricingReport();
        }

        public bool IsCall()
        {
            return isCall;
        }

        public double TradeSide()
        {
            return tradeSide;
        }
    }
}
