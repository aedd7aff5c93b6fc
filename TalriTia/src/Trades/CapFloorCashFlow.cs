/*
 * Pays a caplet or floorlet on the first index: max(index - strike, 0) for a cap, max(strike -
 * index, 0) otherwise.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class CapFloorCashFlow : CashFlow
    {
        public override Double Payoff(Double[] indexes)
        {
            if (isCap)
            {
                // A Strike of 2 (percent) becomes 0.02, so an index of 0.03 pays 0.01 here, while
                // a floor would pay 0.
                return Math.Max(indexes[0] - strike, 0.0);
            }
            else
            {
                return Math.Max(strike - indexes[0], 0.0);
            }
        }

        public Double NumericalStrike()
        {
            return strike;
        }

        public Boolean IsCall()
        {
            return isCap;
        }

        #region Properties

        public Double Strike
        {
            get { return bStrike; }
            set
            {
                bStrike = value;
                // The strike is entered in percent and kept both as given and divided by 100 for
                // the payoff.
                strike = value / 100d;
            }
        }

        public String OptionType
        {
            get { return bOptionType; }
            set
            {
                bOptionType = value;
                // Matching is case-insensitive, and any value other than "CAP" makes the flow a
                // floor; a null value throws from ToUpper.
                isCap = (value.ToUpper() == "CAP");
            }
        }

        #endregion

        #region Private Data

        private Double strike;
        private Double bStrike;
        private Boolean isCap;
        private String bOptionType;

        #endregion

    }
}
