using TalriTia;
using TalriTia.Market.Quotes;
using System;
using TalriTia.Maths.Solvers;

namespace TalriTia.Market
{
    /// <summary>
    /// This is the quote solver for cross currency swaps.
    /// </summary>
    public class CrossCurrencySwapRateSolver : SwapFixFloatSolver
    {
        private bool adjustFix = false;
        private PillarZeroCurve fixDiscCurve = null;
        private PillarZeroCurve fltDiscCurve = null;
        private double cache = 0;
        private double[] cacheFwd = null;
        private Date fxSpotDate;
        private bool isFxSpotDatePillar = false;
        private int idxFxSpotDate = 0;
        /// <summary>
        /// Only constructor, which takes normal solver constructor values (see definition of QuoteSolver objects)
        /// </summary>
        /// <param name="q"></param>
        /// <param name="curveDate"></param>
        /// <param name="instrument"></param>
        /// <param name="firstIndexFixed_"></param>
        /// <param name="domDiscCurve_"></param>
        /// <param name="domProjCurve_"></param>
        /// <param name="forProjCurve_"></param>
        /// <param name="fxSpotDate_"></param>
        public CrossCurrencySwapRateSolver(double q, Date curveDate, CrossCurrencySwapRate instrument, bool firstIndexFixed_, PillarZeroCurve domDiscCurve_, PillarZeroCurve domProjCurve_, PillarZeroCurve forProjCurve_, Date fxSpotDate_)
            : base(q, curveDate, instrument, firstIndexFixed_)
        {
            adjustFix = instrument.AdjustFix;
            if (adjustFix)
            {
                fixDiscCurve = null;
                fltDiscCurve = domDiscCurve_;
                projCurve = domProjCurve_;
            }
            else
            {
                fixDiscCurve = domDiscCurve_;
                fltDiscCurve = null;
                projCurve = forProjCurve_;
            }

            UseIndexDates(instrument);

            if (adjustFix)
            {
                if (payFix.Back() != payFlt.Back())
                    throw new Exception("Mismatch in schedules in swap bootstrap");

                Pillar = payFix.Back();
            }
            else
            {
                if (payFix.Back() != payFlt.Back())
                    throw new Exception("Mismatch in schedules in swap bootstrap");

                Pillar = payFix.Back();
            }
            fxSpotDate = fxSpotDate_;
            if (adjustFix)
            {
                double tcache = 0;

                for (int idx = 0; idx < numberFltCashFlows; ++idx)
                {
                    double DFFixPayDate = fltDiscCurve.P(payFlt[idx]), fwdIdx;
                    if (firstIndexFixed && idx == 0)
                        fwdIdx = firstIndex;
                    else
                    {
                        double ss = projCurve.P(accSFlt[idx]), ee = projCurve.P(accEFlt[idx]);
                        fwdIdx = (ss / ee - 1) / accIndex[idx];
                    }
                    tcache += DFFixPayDate * fwdIdx * accFlt[idx];
                    if (idx == numberFltCashFlows - 1)
                        tcache += DFFixPayDate;
                }

                cache = tcache / fltDiscCurve.P(fxSpotDate);
            }
            else
            {
                double tcache = 0.0;

                for (int idx = 0; idx < numberFixCashFlows; ++idx)
                {
                    double DFFixPayDate = fixDiscCurve.P(payFix[idx]);
                    tcache += DFFixPayDate * quote * accFix[idx];

                    if (idx == numberFixCashFlows - 1)
                        tcache += DFFixPayDate;
                }
                cache = tcache / fixDiscCurve.P(fxSpotDate);
                cacheFwd = new double[numberFltCashFlows];
                for (int idx = 0; idx < numberFltCashFlows; ++idx)
                {
                    double fwdIdx;
                    if (firstIndexFixed && idx == 0)
                        fwdIdx = firstIndex;
                    else
                    {
                        double ss = projCurve.P(accSFlt[idx]), ee = projCurve.P(accEFlt[idx]);
                        fwdIdx = (ss / ee - 1) / accIndex[idx];
                    }
                    cacheFwd[idx] = fwdIdx;
                }
            }
        }
        /// <summary>
        /// Sets current trial curve 
        /// </summary>
        /// <param name="trialCurve">new trial curve</param>
        public override void SetTrialCurve(PillarZeroCurve trialCurve)
        {
            if (adjustFix)
                fixDiscCurve = trialCurve;
            else
                fltDiscCurve = trialCurve;
        }
        /// <summary>
        /// calculates new trial value for the last included pillar object so that PV is zero
        /// </summary>
        /// <param name="pillarDF">the df's corresponding to the pillars</param>
        /// <returns>a solution for the unknown pillar DF</returns>
        public override double Solve(double[] pillarDF)
        {

            double res;
            if (adjustFix)// Quote adusted on floating leg, therefore cache is floating leg and total. 
            {
                double cacheLeg2 = 0;
                for (int idx = 0; idx < numberFixCashFlows - 1; ++idx)
                {
                    double DFFixPayDate = Bootstrapper.PickDiscountFactor(payFix[idx], fixDiscCurve, pillarDF, isPayFixPillar[idx], idxPayFixPillar[idx]);
                    cacheLeg2 += DFFixPayDate * accFix[idx];
                }
                res = (Bootstrapper.PickDiscountFactor(fxSpotDate, fixDiscCurve, pillarDF, isFxSpotDatePillar, idxFxSpotDate) * cache - quote * cacheLeg2) / (1.0 + quote * accFix.Back());
            }
            else // Quote adjusted on fixed swap. Therefore fixed swap is total pv. 
            {
                double cacheLeg1 = 0;
                for (int idx = 0; idx < numberFltCashFlows - 1; ++idx)
                {
                    double DFFltPayDate = Bootstrapper.PickDiscountFactor(payFlt[idx], fltDiscCurve, pillarDF, isPayFltPillar[idx], idxPayFltPillar[idx]);
                    double fwd = cacheFwd[idx];
                    cacheLeg1 += DFFltPayDate * fwd * accFlt[idx];
                }
                res = (Bootstrapper.PickDiscountFactor(fxSpotDate, fltDiscCurve, pillarDF, isFxSpotDatePillar, idxFxSpotDate) * cache - cacheLeg1) / (1.0 + cacheFwd.Back() * accFlt.Back());
            }
            return res;
        }



        /// <summary>
        /// Indentifies which pillars the dates of the instrument (payment and forward datates) corresponds to.
        /// For optimization of calculations.
        /// </summary>
        /// <param name="pillarDate">Array if Dates to which the curve is pillared</param>
        public override void SetCurvePillars(Date[] pillarDate)
        {
            base.SetCurvePillars(pillarDate);
            isFxSpotDatePillar = pillarDate.Contains(fxSpotDate, out idxFxSpotDate);
        }

    }
}
