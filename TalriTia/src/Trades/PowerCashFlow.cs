/*
 * The coupon rate is the gearing times the first index plus a strike, then floored and capped by
 * BoundCashFlow.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class PowerCashFlow : BoundCashFlow
    {
        public override Double CoreValue(Double[] indexes)
        {
            // Example: Gearing 2 and Strike −1 (percent, so −0.01) with an index of 0.03 give 0.06
            // − 0.01 = 0.05.
            return gearing * indexes[0] + strike;
        }


        public Double NumericalGearing()
        {
            return gearing;
        }

        public Double NumericalStrike()
        {
            return strike;
        }

        #region Properties

        public Double Gearing
        {
            get { return bGearing; }
            set
            {
                bGearing = value;
                // The gearing is used as entered; only the strike is a percent value divided by
                // 100.
                gearing = value;
            }
        }
        public Double Strike
        {
            get { return bStrike; }
            set
            {
                bStrike = value;
                strike = value / 100d;
            }
        }

        #endregion

        #region Private Data

        private Double gearing;
        private Double bGearing;
        private Double strike;
        private Double bStrike;

        #endregion
    }
}
