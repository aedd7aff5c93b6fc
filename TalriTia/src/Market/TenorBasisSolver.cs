using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Market
{
    /// <summary>
    /// The quote solver for tenor basis swap.
    /// Supports a tenor spread between two floating leg swaps.
    /// </summary>
    public class TenorBasisSolver : SwapFloatFloatSolver
    {
        private double[] cacheDFAdj = null;

        /// <summary>
        /// Only constructor for the solver. Takes the standard solver constructor values (see definition of QuoteSolver objects)
        /// </summary>
        /// <param name="q"></param>
        /// <param name="curveDate"></param>
        /// <param name="instrument"></param>
        /// <param name="firstIndexFixed_"></param>
        /// <param name="discCurveRef_"></param>
        /// <param name="projCurveRef_"></param>
        public TenorBasisSolver(double q, Date curveDate, TenorBasis instrument, bool firstIndexFixed_, PillarZeroCurve discCurveRef_, PillarZeroCurve projCurveRef_)
            : base(q, curveDate, instrument, firstIndexFixed_, discCurveRef_, projCurveRef_, discCurveRef_, null) {
            if (payRef.Back() != payAdj.Back()) {
                throw new Exception("Mismatch in schedules in tenor basis bootstrap");
            }
            Pillar = accEAdj.Back();
            // calc cache Vars
            cacheDFAdj = new double[numberAdjCashFlows];
            for (int idx = 0; idx < numberAdjCashFlows; ++idx) {
                double DFAdjPayDate = discCurveAdj.P(payAdj[idx]);
                cacheDFAdj[idx] = DFAdjPayDate;
            }
        }
        /// <summary>
        /// calculates new trial value for the last included pillar object so that PV is zero
        /// </summary>
        /// <param name="pillarDF">the df's corresponding to the pillars</param>
        /// <returns>a solution for the unknown pillar DF</returns>
        public override double Solve(double[] pillarDF)
        {
            // includes contibution from floating leg (adjusted)
            double cacheLegAdj = 0;
            for (int idx = 0; idx < numberAdjCashFlows - 1; ++idx)
            {
                double DFPayDate = cacheDFAdj[idx];
                double fwdIdx;
                if (firstIndexFixed && idx == 0) 
                {
                    fwdIdx = firstIndexAdj;
                }
                else 
                {
                    double DFFwdStart = Bootstrapper.PickDiscountFactor(accSAdj[idx], projCurveAdj, pillarDF, isAccSAdjPillar[idx], idxAccSAdjPillar[idx]);
                    double DFFwdEnd = Bootstrapper.PickDiscountFactor(accEAdj[idx], projCurveAdj, pillarDF, isAccEAdjPillar[idx], idxAccEAdjPillar[idx]);
                    fwdIdx = (DFFwdStart / DFFwdEnd - 1) / accIndexAdj[idx];
                }
                cacheLegAdj += DFPayDate * (fwdIdx + basisAdj) * accAdj[idx];
            }
            double resTmp = cachePVFLTRef + cacheDFRef - cacheDFAdj.Back() - cacheLegAdj;

            double coef = cacheDFAdj.Back() * accAdj.Back();
            double res = resTmp / coef - basisAdj;
            return Bootstrapper.PickDiscountFactor(accSAdj.Back(), projCurveAdj, pillarDF, isAccSAdjPillar.Back(), idxAccSAdjPillar.Back()) / (1.0 + res * accIndexAdj.Back());
        }
        public override void SetTrialCurve(PillarZeroCurve trialcurve) { projCurveAdj = trialcurve; }
    }
}
