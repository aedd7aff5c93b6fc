/*
 * Abstract base for a single coupon. Dates, accrual fraction, notional and type are settable
 * properties, and a separate set of state (paid, fixed, fixing value, sign, index values) is
 * written and read through pairs of methods. Subclasses define only Payoff, which maps index
 * values to a rate.
 */
using System;

namespace TalriTia.Trades
{
    public abstract class CashFlow
    {
        #region Public Members

        /// <summary>
        /// Receives the index values the payoff depends on; subclasses read them by position,
        /// starting at element 0.
        /// </summary>
        public abstract Double Payoff(Double[] indexes);

        public void SetIsPaid(Boolean isPaid_)
        {
            isPaid = isPaid_;
        }

        public void SetIsFixed(Boolean isFixed_)
        {
            isFixed = isFixed_;
        }

        public void SetFixing(Double fixingValue_)
        {
            fixingValue = fixingValue_;
        }

        public void SetSign(Double sign_)
        {
            sign = sign_;
        }

        public void SetIndexes(Double[] indexes_)
        {
            // Stores the array reference itself, so later changes to the caller's array show
            // through Indexes().
            indexes = indexes_;
        }

        public Boolean IsPaid()
        {
            return isPaid;
        }

        public Boolean IsFixed()
        {
            return isFixed;
        }

        public Double FixingValue()
        {
            return fixingValue;
        }

        public Double Sign()
        {
            return sign;
        }

        public Double[] Indexes()
        {
            return indexes;
        }

        public Boolean IsSnowBall()
        {
            // The check is case-insensitive; a null Type throws from ToUpper.
            return (Type.ToUpper() == "SNOWBALL");
        }

        #endregion

        #region Properties

        public Date Fixing { get; set; }
        public Date AccStart { get; set; }
        public Date AccEnd { get; set; }
        public Date Pay { get; set; }
        public Double Acc { get; set; }
        public Double Notional { get; set; }
        public String Type { get; set; }

        #endregion

        #region Private Data

        private Boolean isPaid;
        private Boolean isFixed;
        private Double fixingValue;
        private Double sign;
        private Double[] indexes;

        #endregion

        #region Protected Data

        protected CashFlow()
            : base()
        {
        }

        #endregion
    }
}
