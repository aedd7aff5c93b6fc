/*
 * Bootstraps the adjusted leg's discount curve of a cross currency basis swap: for trial pillar
 * discount factors it solves for the discount factor at the final payment date that makes the swap
 * worth zero. The constructor precomputes everything that depends only on the reference curves and
 * the adjusted projection curve. SetCurvePillars must then run to record which FX dates fall on
 * pillars. SetTrialCurve supplies the curve being built, and Solve is called on each iteration,
 * using SolveCN for constant notional swaps and SolveMtM for resetting notional swaps.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Market
{
    /// <summary>
    /// Quote solver for cross currency basis swaps.
    /// Includes valuation of both constant and resetting notional swaps.
    /// </summary>
    public class CrossCurrencyBasisSolver : SwapFloatFloatSolver
    {
        /// <summary>
        /// Forwards of the adjusted leg, one per cash flow, taken from the adjusted projection
        /// curve, which Solve never changes.
        /// </summary>
        private double[] cacheFwdAdj = null;
        private double[] cacheMtMLegFlow = null;
        private bool isMtM = false;
        private bool isResettingRef = false;

        private Date fxSpotDate;
        private bool isFxSpotDatePillar = false;
        private int idxFxSpotDate = 0;

        /// <summary>
        /// Settlement dates of the FX resets, one per reference cash flow; filled only for MtM
        /// swaps, with their pillar flags and indices filled later by SetCurvePillars.
        /// </summary>
        private Date[] fxResetDates = null;
        private bool[] isFxResetPillar = null;
        private int[] idxFxReset = null;
        private double[] cacheFxDf = null;

        /// <summary>
        /// Constructor for the quote solver for cross currency basis swaps. 
        /// Takes normal solver inputs (see QuoteSolver definition) and cross currency basis associated values.
        /// </summary>
        /// <param name="q"></param>
        /// <param name="curveDate"></param>
        /// <param name="instrument"></param>
        /// <param name="firstIndexFixed_"></param>
        /// <param name="discCurveRef_"></param>
        /// <param name="projCurveRef_"></param>
        /// <param name="projCurveAdj_"></param>
        /// <param name="fxSpotDate_"></param>
        /// <param name="fxQuote"></param>
        public CrossCurrencyBasisSolver(double q, Date curveDate, CrossCurrencyBasis instrument, bool firstIndexFixed_, PillarZeroCurve discCurveRef_, 
            PillarZeroCurve projCurveRef_, PillarZeroCurve projCurveAdj_, Date fxSpotDate_, SpotFX fxQuote)
            : base(q, curveDate, instrument, firstIndexFixed_, discCurveRef_, projCurveRef_, null, projCurveAdj_)
        {
            // The solved value is the discount factor at the last payment date, so both legs must
            // end on the same day.
            if (payRef.Back() != payAdj.Back())
            {
                throw new Exception("Mismatch in schedules in cross-currency basis bootstrap");
            }

            Pillar = payAdj.Back();
            isMtM = instrument.MtM;
            isResettingRef = instrument.ResettingRef;
            fxSpotDate = fxSpotDate_;

            // in order to speed up caculation of new df, create cache
            double normizedDF = discCurveRef.P(fxSpotDate);
            // Dividing by the reference discount factor to the FX spot date values the reference
            // leg as of spot; SolveCN multiplies it back by the adjusted curve's factor to that
            // same date.
            cachePVFLTRef /= normizedDF;
            cacheDFRef /= normizedDF;
            cacheFwdAdj = new double[numberAdjCashFlows];
            for (int idx = 0; idx < numberAdjCashFlows; ++idx)
            {
                double fwdIdx;
                if (firstIndexFixed && idx == 0) 
                {
                    fwdIdx = firstIndexAdj;
                }
                else 
                {
                    double ss = projCurveAdj.P(accSAdj[idx]), ee = projCurveAdj.P(accEAdj[idx]);
                    // Simple forward from discount factors: ss 1.0, ee 0.99 and index year
                    // fraction 0.25 give (1/0.99 - 1)/0.25 ≈ 0.0404.
                    fwdIdx = (ss / ee - 1) / accIndexAdj[idx];
                }
                cacheFwdAdj[idx] = fwdIdx;
            }

            if (isMtM)
            {
                cacheMtMLegFlow = new double[numberRefCashFlows];
                fxResetDates = new Date[numberRefCashFlows];
                for (int idx = 0; idx < numberRefCashFlows; ++idx)
                {
                    fxResetDates[idx] = fxQuote.SettlementDate(fixingsRef[idx]);
                    // Reference-curve discounting from the reset settlement date to the payment
                    // date; Solve later multiplies it by the adjusted-curve factor at the reset
                    // date.
                    double cacheFXPayment = discCurveRef.P(payRef[idx]) / discCurveRef.P(fxResetDates[idx]);
                    double fwdIdx;
                    if (firstIndexFixed && idx == 0)
                    {
                        fwdIdx = firstIndexRef;
                    }
                    else
                    {
                        double ss = projCurveRef.P(accSRef[idx]), ee = projCurveRef.P(accERef[idx]);
                        fwdIdx = (ss / ee - 1) / accIndexRef[idx];
                    }
                    // Each reset period pays back notional plus a coupon at forward plus reference
                    // basis, expressed as of its reset date.
                    cacheMtMLegFlow[idx] = cacheFXPayment * (1.0 + (fwdIdx + basisRef) * accRef[idx]);
                }
                // Notional exchange at each later reset, paired with the previous payment date, so
                // there is one entry fewer than reference flows.
                cacheFxDf = new double[numberRefCashFlows - 1];
                for (int idx = 0; idx < numberRefCashFlows - 1; ++idx)
                    cacheFxDf[idx] = discCurveRef.P(payRef[idx]) / discCurveRef.P(fxResetDates[idx+1]);
            }     
        }

        /// <summary>
        /// Determines which valuation method to use based on the quote.
        /// </summary>
        /// <param name="pillarDF">the df's corresponding to the pillars</param>
        /// <returns>a solution for the unknown pillar DF</returns>
        public override double Solve(double[] pillarDF) {
            if (!isMtM) {
                return SolveCN(pillarDF);
            }
            return SolveMtM(pillarDF);
        }
        /// <summary>
        /// Valuation of constant notional cross currency basis swaps.
        /// </summary>
        /// <param name="pillarDF"></param>
        /// <returns></returns>
        private double SolveCN(double[] pillarDF)
        {
            // includes contibution from floating leg (adjusted)
            double cacheLegAdj = 0;
            // The last adjusted flow is left out because its discount factor is the unknown being
            // solved.
            for (int idx = 0; idx < numberAdjCashFlows - 1; ++idx)
            {
                double DFPayDate = Bootstrapper.PickDiscountFactor(payAdj[idx], discCurveAdj, pillarDF, isPayAdjPillar[idx], idxPayAdjPillar[idx]);

                double fwdIdx;
                if (firstIndexFixed && idx == 0)
                {
                    fwdIdx = firstIndexAdj;
                }
                else
                {
                    fwdIdx = cacheFwdAdj[idx];
                }
                cacheLegAdj += DFPayDate * (fwdIdx + basisAdj) * accAdj[idx];
            }
            // The spot-scaled reference leg, including final notional, less the known adjusted
            // coupons, leaves what the final adjusted payment must be worth.
            double resTmp = Bootstrapper.PickDiscountFactor(fxSpotDate, discCurveAdj, pillarDF, isFxSpotDatePillar, idxFxSpotDate) * (cachePVFLTRef + cacheDFRef) - cacheLegAdj;

            // The final payment is notional plus last coupon, so dividing by this gives its
            // discount factor; forward 0.03, basis 0.002 and year fraction 0.5 give a factor of
            // 1.016.
            double coef = 1 + (cacheFwdAdj.Back() + basisAdj) * accAdj.Back();
            return resTmp / coef;
        }
        /// <summary>
        /// Valuation of resettign notional cross currency swap.
        /// </summary>
        /// <param name="pillarDF"></param>
        /// <returns></returns>
        private double SolveMtM(double[] pillarDF)
        {
            // Only a resetting reference leg is handled; any other MtM setup throws.
            if (isResettingRef)
            {
                double cacheDFXChangePayments = 0;
                for (int idx = 0; idx < numberRefCashFlows - 1; ++idx)
                    cacheDFXChangePayments += cacheFxDf[idx] * Bootstrapper.PickDiscountFactor(fxResetDates[idx + 1], discCurveAdj, pillarDF, isFxResetPillar[idx + 1], idxFxReset[idx + 1]);
                
                double cacheLegAdj = 0;
                for (int idx = 0; idx < numberAdjCashFlows - 1; ++idx)
                {
                    double DFPayDate = Bootstrapper.PickDiscountFactor(payAdj[idx], discCurveAdj, pillarDF, isPayAdjPillar[idx], idxPayAdjPillar[idx]);

                    double fwdIdx;
                    if (firstIndexFixed && idx == 0)
                    {
                        fwdIdx = firstIndexAdj;
                    }
                    else
                    {
                        fwdIdx = cacheFwdAdj[idx];
                    }
                    cacheLegAdj += DFPayDate * (fwdIdx + basisAdj) * accAdj[idx];
                }
                double FXInitDFEx = 0;
                for (int idx = 0; idx < numberRefCashFlows; ++idx)
                    FXInitDFEx += cacheMtMLegFlow[idx] * Bootstrapper.PickDiscountFactor(fxResetDates[idx], discCurveAdj, pillarDF, isFxResetPillar[idx], idxFxReset[idx]);

                // Value of the reset-scaled reference flows, less the adjusted coupons and the
                // intermediate notional exchanges, on a notional of 1.
                double resTmp = FXInitDFEx - cacheLegAdj - cacheDFXChangePayments;

                double coef = 1 + (cacheFwdAdj.Back() + basisAdj) * accAdj.Back();
                double res = resTmp / coef;// notional 1
                return res;
            }
            else
            {
                throw new Exception("MtM bootstrap with resetting adjusted leg not supported");
            }
        }
        /// <summary>
        /// Replaces the adjusted-leg discount curve, which is the curve being bootstrapped and is
        /// read by every PickDiscountFactor call in Solve.
        /// </summary>
        public override void SetTrialCurve(PillarZeroCurve trialcurve) { discCurveAdj = trialcurve; }

        public override void SetCurvePillars(Date[] pillarDate)
        {
            base.SetCurvePillars(pillarDate);
            // Pillar flag and index of the FX spot date, used by SolveCN.
            isFxSpotDatePillar = pillarDate.Contains(fxSpotDate, out idxFxSpotDate);
            if (isMtM)
            {
                // Sized by reference flows and built only for MtM swaps, the only case where
                // fxResetDates exists; SolveMtM indexes these arrays, so this must run before it.
                isFxResetPillar = new bool[numberRefCashFlows]; idxFxReset = new int[numberRefCashFlows];
                for (int idx = 0; idx < numberRefCashFlows; ++idx)
                    isFxResetPillar[idx] = pillarDate.Contains(fxResetDates[idx], out idxFxReset[idx]);
            }
        }
    }
}
