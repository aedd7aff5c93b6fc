/*
 * Pays a big coupon when the first index is above the strike and a small coupon otherwise;
 * BoundCashFlow then applies any floor and cap.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class DigitalCashFlow : BoundCashFlow
    {
        public override Double CoreValue(Double[] indexes)
        {
            // The comparison is strict, so an index equal to the strike pays the small coupon. A
            // SmallCoupon of 1 and a BigCoupon of 5 give 0.01 and 0.05.
            return (indexes[0] > strike) ? bigCoupon : smallCoupon;
        }

        public Double NumericalStrike()
        {
            return strike;
        }

        public Double NumericalSmallCoupon()
        {
            return smallCoupon;
        }

        public Double NumericalBigCoupon()
        {
            return bigCoupon;
        }

        #region Properties

        public Double Strike
        {
            get { return bStrike; }
            set
            {
                bStrike = value;
                // Unlike the coupons, the strike is not divided by 100, so it must be entered in
                // the same units as the index value.
                strike = value;
            }
        }
        public Double SmallCoupon
        {
            get { return bSmallCoupon; }
            set
            {
                bSmallCoupon = value;
                smallCoupon = value / 100d;
            }
        }
        public Double BigCoupon
        {
            get { return bBigCoupon; }
            set
            {
                bBigCoupon = value;
                bigCoupon = value / 100d;
            }
        }

        #endregion

        #region Private Data

        private Double strike;
        private Double bStrike;
        private Double smallCoupon;
        private Double bSmallCoupon;
        private Double bigCoupon;
        private Double bBigCoupon;

        #endregion
    }
}
