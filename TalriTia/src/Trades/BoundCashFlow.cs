/*
 * Subclasses supply an unbounded coupon rate through CoreValue, and Payoff clamps it to an
 * optional floor and cap. Each bound is set as a percent string and is enabled only when that
 * string parses as a number.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public abstract class BoundCashFlow : CashFlow
    {
        public abstract Double CoreValue(Double[] indexes);

        public override Double Payoff(Double[] indexes)
        {
            Double value = CoreValue(indexes);

            // The floor is applied before the cap, so if the floor exceeds the cap the cap wins;
            // for example value 0.03, floor 0.01 and cap 0.025 give 0.025.
            if (isFloor && isCap)
            {
                return Math.Min(Math.Max(value, floor), cap);
            }
            else if (isFloor && !isCap)
            {
                return Math.Max(value, floor);
            }
            else if (!isFloor && isCap)
            {
                return Math.Min(value, cap);
            }
            else
            {
                return value;
            }
        }

        #region Properties

        public String Floor
        {
            get { return bFloor; }
            set
            {
                bFloor = value;
                // TryParse uses the current culture's number format. An empty or unparseable
                // string makes it return false, which disables the floor; a parsed "1.5" becomes
                // 0.015.
                isFloor = Double.TryParse(value, out floor);
                floor /= 100d;
            }
        }
        public String Cap
        {
            get { return bCap; }
            set
            {
                bCap = value;
                isCap = Double.TryParse(value, out cap);
                cap /= 100d;
            }

        }

        #endregion

        #region Protected Data

        protected Double floor;
        protected Double cap;
        protected String bFloor;
        protected String bCap;
        private Boolean isFloor;
        private Boolean isCap;

        protected BoundCashFlow()
            : base()
        {
        }

        #endregion
    }
}
