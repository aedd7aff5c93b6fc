/*
 * A spread cash flow that also stores an accrued rate and an accrued flag for callers to set and
 * read. Its Payoff always throws, so it cannot be priced through the generic payoff.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class OISpreadCashFlow : SpreadCashFlow
    {
        public override Double Payoff(Double[] indexes)
        {
            throw new System.Exception("Overnight index payoff not supported");
        }

        public void SetAccruedRate(Double r)
        {
            accruedRate = r;
        }

        public Double AccruedRate()
        {
            return accruedRate;
        }

        public void SetIsAccrued(Boolean isAccrued_)
        {
            isAccrued = isAccrued_;
        }

        public Boolean IsAccrued()
        {
            return isAccrued;
        }

        #region Private Members
        Double accruedRate;
        Boolean isAccrued;
        #endregion
    }
}
