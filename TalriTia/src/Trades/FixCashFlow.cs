/*
 * Pays a constant coupon rate whatever the index values are. Coupon is entered in percent and kept
 * divided by 100, so 4 becomes 0.04.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class FixCashFlow : CashFlow
    {
        /// <summary>
        /// The indexes argument is ignored.
        /// </summary>
        public override Double Payoff(Double[] indexes)
        {
            return coupon;
        }

        public Double NumericalCoupon()
        {
            return coupon;
        }

        #region Properties

        public Double Coupon
        {
            get { return bCoupon; }
            set
            {
                bCoupon = value;
                coupon = value / 100d;
            }
        }

        #endregion

        #region Private Data

        private Double coupon;
        private Double bCoupon;

        #endregion
    }
}
