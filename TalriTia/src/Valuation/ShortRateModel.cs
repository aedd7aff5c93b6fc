using System;

namespace TalriTia.Valuation
{
    /*!
     * \class ShortRateModel
     * 
     * Virtual class that wraps all possible short-rate models
     * 
     */
    public abstract class ShortRateModel : InterestRateModel
    {
        /// <summary>
        /// Every rate, payoff and numeraire method below reads this field, so derived classes must
        /// assign it.
        /// </summary>
        protected TalriTia.Processes.ShortRateProcess process;                             /*! The "reduced rate + drift-less" process */

        /*!
         * \brief Gets a index value based on the "reduced rate + drift" and on a given
         * integration time
         * 
         * \param index An index object to get the properties from
         * 
         * \return A double with the index value
         */
        public override double Index(ModelIndex index)
        {
            double integrationTime = index.FixingTime();
            // The rate is read at the index's fixing time, not at the current simulation time.
            return index.MCValue(this.process.ReducedRate(integrationTime));
        }

        public override double Payoff(ModelPayoff cashFlow, double t)
        {
            return cashFlow.MCPayoff(this.process.ReducedRate(t));
        }

        public override double Rate(ModelPayoff payoff)
        {
            // Coupons and snowballs look the rate up by the payoff's fixing index rather than by a
            // time.
            return payoff.MCCoupon(this.process.ReducedRate(payoff.FixingIdx()));
        }

        public override double Snowball(ModelPayoff payoff, double previousRate)
        {
            return payoff.MCSnowball(this.process.ReducedRate(payoff.FixingIdx()), previousRate);
        }

        /*!
         * \brief Gets the bank account based on the reduced rate (inverse of the reduced B(t))
         * 
         * \param t Simulation time
         * 
         * \return A double with B(t) for a given time in "natural notional units"
         */
        public override double ReducedBankAccount(double t)
        {
            // B(t) = exp(integral of the reduced rate). For example, an integral of 0.03 gives
            // about 1.0305.
            return Math.Exp(process.IntegralReducedRate(t));
        }

        public override double Numeraire(double t)
        {
            // The numeraire is the reduced bank account, so Monte Carlo discounting divides by
            // B(t).
            return ReducedBankAccount(t);
        }

        /*!
         * \brief Default constructor
         * 
         */
        /// <summary>
        /// Default Constructor
        /// </summary>
        protected ShortRateModel() { }

    }
}
