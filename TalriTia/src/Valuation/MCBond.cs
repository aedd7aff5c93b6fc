/*
 * Holds per-cash-flow arrays for one leg of a Monte Carlo valuation. The constructor reads fixing
 * and pay times, notionals and norms from the MCLeg. On each path CalculateCashFlows fills the
 * coupons, then DiscountAccumulate adds coupon/numeraire into running sums. Average divides those
 * sums by the path count. UnderlyingLegPV then scales by the model's initial scaling on the zero
 * curve, using the model saved by the last CalculateCashFlows call.
 */
using TalriTia.Market;

namespace TalriTia.Valuation
{
    public class MCBond
    {

        protected MCLeg leg;
        /// <summary>
        /// Running sum of discounted coupons over paths; after Average it holds the mean.
        /// </summary>
        protected double[] underlyingLeg;
        protected double[] underlyingCouponLeg;
        protected double[] tFixLeg;
        protected double[] tPayLeg;
        protected double[] notionalLeg;
        protected double[] normLeg;
        protected int nCashFlowsLeg;

        protected double maturity;
        protected Model model;

        public MCBond(MCLeg leg_)
        {
            leg = leg_;
            tPayLeg = leg.TPay();
            tFixLeg = leg.TFix();
            nCashFlowsLeg = tPayLeg.Length;
            underlyingLeg = new double[nCashFlowsLeg];
            underlyingCouponLeg = new double[nCashFlowsLeg];
            notionalLeg = leg.Notional();
            normLeg = leg.Norm();
            // Maturity is the last pay time.
            maturity = tPayLeg.Back();
        }

        public virtual void CalculateCashFlows(Model m)
        {
            // The out argument replaces the array reference with the leg's output for this path.
            leg.CalculateCashFlows(m, out underlyingCouponLeg);
            model = m;
        }

        public virtual void DiscountAccumulate(Model model)
        {
            for (int i = 0; i < nCashFlowsLeg; i++)
                underlyingLeg[i] += underlyingCouponLeg[i] / model.Numeraire(tPayLeg[i]);
        }

        public virtual void Average(int nMC)
        {
            double n = nMC;
            for (int i = 0; i < nCashFlowsLeg; i++)
                underlyingLeg[i] /= n;
        }

        public void UnderlyingLegPV(out double[] uleg, YieldCurve discCurve)
        {
            uleg = new double[nCashFlowsLeg];
            ZeroCurve zCurve = discCurve.ZeroCurve();
            for (int i = 0; i < nCashFlowsLeg; i++)
                uleg[i] = underlyingLeg[i] * model.InitialScaling(zCurve, tPayLeg[i]);
        }

        public double Maturity()
        {
            return maturity;
        }

        public virtual double EffectiveMaturity()
        {
            return Maturity();
        }
    }
}
