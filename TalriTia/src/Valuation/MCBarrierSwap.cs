using TalriTia.Market;
using TalriTia.Trades;
using System;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Swap in which each coupon pays only if the barrier reports it in at that coupon's fixing
    /// time.
    /// </summary>
    public class MCBarrierSwap : MCExoticSwap
    {
        private MCBarrier barrier;

        public MCBarrierSwap(MCLeg leg1_, MCLeg leg2_, MCBarrier barrier_) : base(leg1_, leg2_)
        {
            barrier = barrier_;
        }

        protected override void CalculateExoticCashFlows(Model model)
        {
            for (int i = 0; i < nCashFlowsLeg1; i++)
            {
                // A knocked-out coupon becomes zero while the underlying coupon is kept, so both
                // sets can be reported.
                exoticCouponLeg1[i] = barrier.CashFlowIsIn(model, tFixLeg1[i]) ? underlyingCouponLeg1[i] : 0.0;
            }
            for (int i = 0; i < nCashFlowsLeg2; i++)
            {
                exoticCouponLeg2[i] = barrier.CashFlowIsIn(model, tFixLeg2[i]) ? underlyingCouponLeg2[i] : 0.0;
            }
        }

        /// <summary>
        /// Clears the call's and the barrier's state between paths.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            barrier.Reset();
        }

        public override double EffectiveMaturity()
        {
            // A knock-out ends the path at the earlier of the base maturity and the barrier trigger
            // time; a knock-in only switches the coupons on, so the path runs on.
            if (barrier is SingleBarrier single && single.IsInBarrier())
                return base.EffectiveMaturity();
            return Math.Min(base.EffectiveMaturity(), barrier.TimeTriggered());
        }
    }
}
