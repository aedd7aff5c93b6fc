using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Market
{
    /// <summary>
    /// Abstract class for calculating pricing of quotes for fixed float swaps.
    /// Includes functionality for generating valuation schedules and finding pillar/non-pillar objects.
    /// </summary>
    public abstract class SwapFixFloatSolver : QuoteSolver
    {
        protected PillarZeroCurve projCurve = null;
        protected bool firstIndexFixed = false;
        protected Period payDelay;

        protected int numberFixCashFlows;
        protected Date[] accSFix, accEFix, payFix;
        protected double[] accFix;
        protected bool[] isAccSFixPillar;
        protected bool[] isAccEFixPillar;
        protected bool[] isPayFixPillar;
        protected int[] idxAccSFixPillar;
        protected int[] idxAccEFixPillar;
        protected int[] idxPayFixPillar;


        // data for floating leg
        protected int numberFltCashFlows;
        protected Date[] accSFlt, accEFlt, payFlt;
        protected double[] accFlt;
        protected double[] accIndex;
        protected bool[] isAccSFltPillar;
        protected bool[] isAccEFltPillar;
        protected bool[] isPayFltPillar;
        protected int[] idxAccSFltPillar;
        protected int[] idxAccEFltPillar;
        protected int[] idxPayFltPillar;
        protected double firstIndex;
        /// <summary>
        /// Takes all inputs needed to perform valuations. The instrument type to those quotes supported (i.e. cross currency and ibor/ois fix-float swaps)
        /// </summary>
        /// <param name="q">current rate, spread or upfront of the quote</param>
        /// <param name="curveDate">The date of the curve</param>
        /// <param name="instrument">The instrument object, supported types (Cross currency, fix-float swaps)</param>
        /// <param name="firstIndexFixed_">Weather the value of the first float index should be fixed to a value (normaly the external fixed forward for the period)</param>
        public SwapFixFloatSolver(double q, Date curveDate, SwapFixFloat instrument, bool firstIndexFixed_) : base(q) {
            firstIndexFixed = firstIndexFixed_;
            
            IRSScheduler scheduler = instrument.Scheduler();
            payDelay = scheduler.PayDelay();
            firstIndex = firstIndexFixed ? instrument.Index().GetCurrentValue() : 0;

            scheduler.FixedLegSchedule(curveDate, instrument.Term, out accSFix, out accEFix, out payFix, out accFix);
            numberFixCashFlows = accSFix.Length;

            scheduler.FloatLegSchedule(curveDate, instrument.Term, out accSFlt, out accEFlt, out payFlt, out accFlt);
            numberFltCashFlows = accSFlt.Length;


            DayCounter indexDayCount = instrument.Index().DayCount();
            accIndex = new double[numberFltCashFlows];
            for (int idx = 0; idx < numberFltCashFlows; ++idx)
                accIndex[idx] = indexDayCount.YearFraction(accSFlt[idx], accEFlt[idx]);
        }
        protected void UseIndexDates(SwapFixFloat instrument) {
            IRSScheduler scheduler = instrument.Scheduler();
            CashRate index = instrument.Index();
            Calendar lc = (index).GetCalendar();
            BusinessDayConvention bcc = (index).BSD();
            Period effShift = scheduler.EffShift();
            Date[] fixings = ScheduleCalculator.FixingSchedule(accSFlt, effShift, scheduler.Calendar(), bcc);
            Period spot2eff = (index).EffShift();
            Period indexTenor = scheduler.Tenor();

            for (int idx = 0; idx < numberFltCashFlows; ++idx)
            {
                accSFlt[idx] = lc.Advance(fixings[idx], spot2eff, bcc, false);
                accEFlt[idx] = lc.Advance(accSFlt[idx], indexTenor, bcc, false);
            }
            DayCounter indexDayCount = (index).DayCount();
            
            accIndex = new double[numberFltCashFlows];
            for (int idx = 0; idx < numberFltCashFlows; ++idx)
                accIndex[idx] = indexDayCount.YearFraction(accSFlt[idx], accEFlt[idx]);
        }

        /// <summary>
        /// Indentifies which pillars the dates of the instrument (payment and forward datates) corresponds to.
        /// For optimization of calculations.
        /// </summary>
        /// <param name="pillarDate">Array if Dates to which the curve is pillared</param>
        public override void SetCurvePillars(Date[] pillarDate) {
            isAccSFixPillar = new bool[numberFixCashFlows];            isAccEFixPillar = new bool[numberFixCashFlows];            isPayFixPillar = new bool[numberFixCashFlows];
            idxAccSFixPillar = new int[numberFixCashFlows];            idxAccEFixPillar = new int[numberFixCashFlows];            idxPayFixPillar = new int[numberFixCashFlows];
            for (int idx = 0; idx < numberFixCashFlows; ++idx)
            {
                isAccSFixPillar[idx] = pillarDate.Contains(accSFix[idx], out idxAccSFixPillar[idx]);
                if (idx < numberFixCashFlows - 1)
                {
                    isAccEFixPillar[idx] = pillarDate.Contains(accEFix[idx], out idxAccEFixPillar[idx]);
                    isPayFixPillar[idx] = pillarDate.Contains(payFix[idx], out idxPayFixPillar[idx]);
                }
                else
                {
                    isAccEFixPillar[idx] = false; idxAccEFixPillar[idx] = 0;
                    isPayFixPillar[idx] = false; idxPayFixPillar[idx] = 0;
                }
            }
            isAccSFltPillar = new bool[numberFltCashFlows];            isAccEFltPillar = new bool[numberFltCashFlows];            isPayFltPillar = new bool[numberFltCashFlows];
            idxAccSFltPillar = new int[numberFltCashFlows];            idxAccEFltPillar = new int[numberFltCashFlows];            idxPayFltPillar = new int[numberFltCashFlows];
            for (int idx = 0; idx < numberFltCashFlows; ++idx)
            {
                isAccSFltPillar[idx] = pillarDate.Contains(accSFlt[idx], out idxAccSFltPillar[idx]);
                if (idx < numberFltCashFlows - 1)
                {
                    isAccEFltPillar[idx] = pillarDate.Contains(accEFlt[idx], out idxAccEFltPillar[idx]);
                    isPayFltPillar[idx] = pillarDate.Contains(payFlt[idx], out idxPayFltPillar[idx]);
                }
                else
                {
                    isAccEFltPillar[idx] = false; idxAccEFltPillar[idx] = 0;
                    isPayFltPillar[idx] = false; idxPayFltPillar[idx] = 0;
                }
            }
        }

    }
}
