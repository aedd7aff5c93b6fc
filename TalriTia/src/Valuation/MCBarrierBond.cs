using System;

namespace TalriTia.Valuation
{
    public class MCBarrierBond : MCExoticBond
    {
        MCBarrier barrier;

        public MCBarrierBond(MCLeg leg_, MCBarrier barrier_) : base(leg_)
        {
            barrier = barrier_;
        }

        /// <summary>
        /// A coupon is kept only while the barrier reports it as in at that coupon's fixing time.
        /// Otherwise it pays zero.
        /// </summary>
        protected override void CalculateExoticCashFlows(Model model)
        {
            for (int i = 0; i < nCashFlowsLeg; i++)
                exoticCouponLeg[i] = barrier.CashFlowIsIn(model, tFixLeg[i]) ? underlyingCouponLeg[i] : 0.0;
        }

        protected override void Reset()
        {
            base.Reset();
            barrier.Reset();
        }

        /// <summary>
        /// A triggered knock-out barrier ends the bond early, so the earlier of leg maturity and
        /// trigger time is used; a knock-in one only switches the coupons on.
        /// </summary>
        public override double EffectiveMaturity()
        {
            if (barrier is SingleBarrier single && single.IsInBarrier())
                return base.EffectiveMaturity();
            return Math.Min(base.EffectiveMaturity(), barrier.TimeTriggered());
        }
    }
}
