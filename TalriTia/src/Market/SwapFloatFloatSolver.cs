/*
 * Prices a float-float swap quote for curve bootstrapping by splitting the swap into a reference
 * leg, valued once at construction, and an adjusted leg that derived solvers value against a trial
 * curve. The constructor builds both leg schedules and gives the quoted spread q to exactly one
 * leg. It then rewrites each leg's accrual dates to its index's fixing-based dates and caches the
 * reference leg's float PV and final discount factor. SetCurvePillars must run before any solve
 * that reads the pillar flags and positions. Derived classes supply Solve and the trial curve, as
 * TenorBasisSolver does by replacing projCurveAdj.
 */
using TalriTia.Market.Quotes;
using System;
namespace TalriTia.Market
{
    /// <summary>
    /// Calculates pricing of quotes for float float swaps.
    /// Includes functionality for generating valuation schedules based on requested Tenor (note curve tenors).
    /// Includes functionality for finding pillar/non-pillar objects, which results in significant speed boosts. 
    /// </summary>
    public abstract class SwapFloatFloatSolver : QuoteSolver
    {
        // discounting curves, projection curves may or may not differ for each leg
        // adjusted rate is generated from no fixing curve, and therefore, the late should be built first
        protected PillarZeroCurve discCurveRef, projCurveRef;
        /// <summary>
        /// TenorBasisSolver passes null for projCurveAdj, so the curve is only usable after
        /// SetTrialCurve assigns the trial curve.
        /// </summary>
        protected PillarZeroCurve discCurveAdj, projCurveAdj; // these are not constant, as metioned 

        protected bool firstIndexFixed = false;
        private Period payDelay;

        // data for reference leg
        protected int numberRefCashFlows;
        /// <summary>
        /// ReferenceLegSchedule fills these, and UseIndexRefDates later overwrites the start and
        /// end dates with index dates. payRef and accRef keep the schedule's values and still drive
        /// payment discounting and accrual.
        /// </summary>
        protected Date[] accSRef, accERef, payRef;
        protected double[] accRef;
        protected double[] accIndexRef;
        protected bool[] isAccSRefPillar;
        protected bool[] isAccERefPillar;
        protected bool[] isPayRefPillar;
        protected int[] idxAccSRefPillar;
        protected int[] idxAccERefPillar;
        protected int[] idxPayRefPillar;
        /// <summary>
        /// Read only for the first period, and only when firstIndexFixed is set; otherwise it stays
        /// 0.
        /// </summary>
        protected double firstIndexRef;
        /// <summary>
        /// Exactly one of basisRef and basisAdj equals the quote q; the other is 0.
        /// </summary>
        protected double basisRef;

        // data for adjusted leg
        protected int numberAdjCashFlows;
        protected Date[] accSAdj, accEAdj, payAdj;
        protected double[] accAdj;
        protected double[] accIndexAdj;
        protected bool[] isAccSAdjPillar;
        protected bool[] isAccEAdjPillar;
        protected bool[] isPayAdjPillar;
        protected int[] idxAccSAdjPillar;
        protected int[] idxAccEAdjPillar;
        protected int[] idxPayAdjPillar;
        protected double firstIndexAdj;
        protected double basisAdj;

        // cache values used for solver
        protected Date[] fixingsRef;
        protected Date[] fixingsAdj;
        /// <summary>
        /// Reference-leg float PV, including its basis, without any notional term; cacheDFRef holds
        /// the discount factor at the last reference payment date.
        /// </summary>
        protected double cachePVFLTRef = 0.0;
        protected double cacheDFRef = 0.0;
        public SwapFloatFloatSolver(double q, Date curveDate, SwapFloatFloat instrument, bool firstIndexFixed_, PillarZeroCurve discCurveRef_, PillarZeroCurve projCurveRef_, PillarZeroCurve discCurveAdj_, PillarZeroCurve projCurveAdj_)
            : base(q)
        {
            firstIndexFixed = firstIndexFixed_;
            discCurveRef = discCurveRef_;
            projCurveRef = projCurveRef_;
            discCurveAdj = discCurveAdj_;
            projCurveAdj = projCurveAdj_;

            TBSScheduler scheduler = instrument.Scheduler();
            payDelay = scheduler.PayDelay();
            firstIndexRef = firstIndexFixed ? instrument.IndexRef().GetCurrentValue() : 0;
            firstIndexAdj = firstIndexFixed ? instrument.IndexAdj().GetCurrentValue() : 0;

            scheduler.ReferenceLegSchedule(curveDate, instrument.Term, out accSRef, out accERef, out payRef, out accRef);
            numberRefCashFlows = accSRef.Length;

            scheduler.AdjustedLegSchedule(curveDate, instrument.Term, out accSAdj, out accEAdj, out payAdj, out accAdj);
            numberAdjCashFlows = accSAdj.Length;

            bool basisAddedToReference = instrument.BasisAddedToReferenceLeg();
            // For example, with q = 0.0010 and the basis on the reference leg, basisRef = 0.0010
            // and basisAdj = 0.
            basisRef = basisAddedToReference ? q : 0.0;
            basisAdj = basisAddedToReference ? 0.0 : q;

            // This must run before the cache loop, because the forwards below read the rewritten
            // accrual dates and accIndexRef.
            UseIndexRefDates(instrument);
            UseIndexAdjDates(instrument);

            // caliculate cache variables
            cachePVFLTRef = 0.0;
            for (int idx = 0; idx < numberRefCashFlows; ++idx)
            {
                double fwdIdx;
                if (firstIndexFixed && idx == 0)
                {
                    fwdIdx = firstIndexRef;
                }
                else 
                {
                    // The simple forward is (P(start)/P(end) - 1)/tau. For example, 0.99/0.98 =
                    // 1.010204, so with tau = 0.25 the forward is about 0.0408.
                    double ss = projCurveRef.P(accSRef[idx]), ee = projCurveRef.P(accERef[idx]);
                    fwdIdx = (ss / ee - 1) / accIndexRef[idx];
                }
                cachePVFLTRef += discCurveRef.P(payRef[idx]) * (fwdIdx + basisRef) * accRef[idx];
            }
            
            // TenorBasisSolver adds this to the reference PV as the final notional term of the
            // reference leg.
            cacheDFRef = discCurveRef.P(payRef.Back());
        }
        protected void UseIndexRefDates(SwapFloatFloat instrument)
        {
            TBSScheduler scheduler = instrument.Scheduler();
            CashRate index = instrument.IndexRef();

            Calendar lc = (index).GetCalendar();

            BusinessDayConvention bcc = (index).BSD();
            Period shift1 = scheduler.EffShift();
            // Fixing dates are the schedule's accrual starts moved by the scheduler's EffShift on
            // the scheduler calendar, using the index's business day convention.
            fixingsRef = ScheduleCalculator.FixingSchedule(accSRef, shift1, scheduler.Calendar(), bcc);
            Period shift2 = (index).EffShift();
            Period indexTenor = scheduler.ReferenceTenor();

            DayCounter indexDayCount = (index).DayCount();
            accIndexRef = new double[numberRefCashFlows];
            for (int idx = 0; idx < numberRefCashFlows; ++idx)
            {
                // The index period starts at the fixing date advanced by the index's own EffShift
                // on the index calendar and ends one reference tenor later. accIndexRef is this
                // period's fraction under the index day count.
                accSRef[idx] = lc.Advance(fixingsRef[idx], shift2, bcc, false);
                accERef[idx] = lc.Advance(accSRef[idx], indexTenor, bcc, false);

                accIndexRef[idx] = indexDayCount.YearFraction(accSRef[idx], accERef[idx]);
            }

        }

        /// <summary>
        /// Mirrors UseIndexRefDates for the adjusted leg but uses the AdjustedTenor and the
        /// adjusted index.
        /// </summary>
        protected void UseIndexAdjDates(SwapFloatFloat instrument)
        {
            TBSScheduler scheduler = instrument.Scheduler();
            CashRate index = instrument.IndexAdj();

            Calendar lc = (index).GetCalendar();

            BusinessDayConvention bcc = (index).BSD();
            Period shift1 = scheduler.EffShift();
            fixingsAdj = ScheduleCalculator.FixingSchedule(accSAdj, shift1, scheduler.Calendar(), bcc);
            Period shift2 = (index).EffShift();
            Period indexTenor = scheduler.AdjustedTenor();

            DayCounter indexDayCount = (index).DayCount();
            accIndexAdj = new double[numberAdjCashFlows];
            for (int idx = 0; idx < numberAdjCashFlows; ++idx)
            {
                accSAdj[idx] = lc.Advance(fixingsAdj[idx], shift2, bcc, false);
                accEAdj[idx] = lc.Advance(accSAdj[idx], indexTenor, bcc, false);

                accIndexAdj[idx] = indexDayCount.YearFraction(accSAdj[idx], accEAdj[idx]);
            }
        }

        /// <summary>
        /// Indentifies which pillars the dates of the instrument (payment and forward datates) corresponds to.
        /// For optimization of calculations.
        /// </summary>
        /// <param name="pillarDate">Array if Dates to which the curve is pillared</param>
        public override void SetCurvePillars(Date[] pillarDate) {
            // For every accrual start, accrual end and payment date, the code stores whether it
            // lies on a pillar and at which position. This lets Bootstrapper.PickDiscountFactor
            // take the trial pillar DF directly instead of asking the curve.
            isAccSRefPillar = new bool[numberRefCashFlows];            isAccERefPillar = new bool[numberRefCashFlows];            isPayRefPillar = new bool[numberRefCashFlows];
            idxAccSRefPillar = new int[numberRefCashFlows];            idxAccERefPillar = new int[numberRefCashFlows];            idxPayRefPillar = new int[numberRefCashFlows];
            for (int idx = 0; idx < numberRefCashFlows; ++idx)
            {
                isAccSRefPillar[idx] = pillarDate.Contains(accSRef[idx], out idxAccSRefPillar[idx]);
                if (idx < numberRefCashFlows - 1)
                {
                    isAccERefPillar[idx] = pillarDate.Contains(accERef[idx], out idxAccERefPillar[idx]);
                    isPayRefPillar[idx] = pillarDate.Contains(payRef[idx], out idxPayRefPillar[idx]);
                }
                else
                {
                    // The last period's end and payment dates are always flagged as off-pillar,
                    // with placeholder index 0. Derived solvers treat this period as the unknown
                    // and handle it outside the pillar lookup.
                    isAccERefPillar[idx] = false; idxAccERefPillar[idx] = 0;
                    isPayRefPillar[idx] = false; idxPayRefPillar[idx] = 0;
                }
            }

            isAccSAdjPillar = new bool[numberAdjCashFlows];            isAccEAdjPillar = new bool[numberAdjCashFlows];            isPayAdjPillar = new bool[numberAdjCashFlows];
            idxAccSAdjPillar = new int[numberAdjCashFlows];            idxAccEAdjPillar = new int[numberAdjCashFlows];            idxPayAdjPillar = new int[numberAdjCashFlows];
            for (int idx = 0; idx < numberAdjCashFlows; ++idx)
            {
                // The adjusted leg gets the same treatment, and its start flags are used by
                // TenorBasisSolver for the forward start dates, including the last one.
                isAccSAdjPillar[idx] = pillarDate.Contains(accSAdj[idx], out idxAccSAdjPillar[idx]);
                if (idx < numberAdjCashFlows - 1)
                {
                    isAccEAdjPillar[idx] = pillarDate.Contains(accEAdj[idx], out idxAccEAdjPillar[idx]);
                    isPayAdjPillar[idx] = pillarDate.Contains(payAdj[idx], out idxPayAdjPillar[idx]);
                }
                else
                {
                    isAccEAdjPillar[idx] = false; idxAccEAdjPillar[idx] = 0;
                    isPayAdjPillar[idx] = false; idxPayAdjPillar[idx] = 0;
                }
            }

        }
    }
}
