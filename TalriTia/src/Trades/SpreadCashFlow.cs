/*
 * Pays the first index plus a spread. Spread is entered in basis points and divided by 10000, so
 * 25 becomes 0.0025 and an index of 0.03 pays 0.0325.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class SpreadCashFlow : CashFlow
    {
        public override Double Payoff(Double[] indexes)
        {
            return indexes[0] + spread;
        }

        public Double NumericalSpread()
        {
            return spread;
        }

        #region Properties

        public Double Spread
        {
            get { return bSpread; }
            set
            {
                bSpread = value;
                spread = value / 10000d;
            }
        }

        #endregion

        #region Private Data

        private Double spread;
        private Double bSpread;

        #endregion
    }
}
