using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary> 
    /// Abstract CMS index model details. This class handles 
    /// all the details about the constituents of a swap, but doesn't 
    /// perform model calculation. Derived classes will address this
    /// purpose
    /// </summary>
    public abstract class ModelCMS : ModelIndex
    {
        /// <summary>
        /// Period counts of the fixed and floating legs; annAcc and payFix have nAnnuity entries,
        /// and the floating arrays have nFlt entries.
        /// </summary>
        protected int nAnnuity;
        protected int nFlt;

        protected double[] annAcc;
        protected double[] fltRatioAcc;

        protected Date[] payFix;
        protected Date[] payFlt;

        protected Date[] indexAccS;
        protected Date[] indexAccE;

        /// <summary> <para>PDE CMS index model details. Given a swap rate (specified by the first
        /// state variable X) returns:</para>
        /// <para>(i) Swap Annuity = sum (i = 1 : n) { bond(S, T_i) }</para>
        /// <para>(ii) PV of float leg = Libor(S) * annuity</para></summary>
        public abstract void PDE1FSwapParts(double X, out double annuity, out double pvFlt);

        /// <summary> <para>MC CMS index model details. Given a swap rate (specified by the first
        /// state variable X) returns:</para>
        /// <para>(i) Swap Annuity = sum (i = 1 : n) { bond(S, T_i) }</para>
        /// <para>(ii) PV of float leg = Libor(S) * annuity</para></summary>
        public abstract void MCSwapParts(double X, out double annuity, out double pvFlt);

        /// <summary> 
        /// Constructor set up all the common parameters among all CMS models
        /// </summary>
        public ModelCMS(Index index, Date fixing_, Date valDate, int stateRank_ = 0)
            : base(fixing_, valDate, stateRank_)
        {
            // Only CMSIndex is accepted; the state rank is passed on to the base.
            if (index is CMSIndex)
            {
                var cmsq = ((CMSIndex)index).SwapQuote();
                var sched = cmsq.Scheduler();
                var bsd = sched.BSD();
                var dayCount = cmsq.Index().DayCount();
                Date[] accS1;
                Date[] accE_1;;
                sched.FixedLegSchedule(fixing_, cmsq.Term, out accS1,
                                                         out accE_1, out payFix, out annAcc);

                // The fixed-leg accruals decide the annuity length.
                nAnnuity = annAcc.Length;

                Date[] accS2;
                Date[] accE_2;
                double[] accAcc;
                sched.FloatLegSchedule(fixing_, cmsq.Term, out accS2,
                                                             out accE_2, out payFlt, out accAcc);
                nFlt = accAcc.Length;

                // Index periods are rebuilt from the floating-leg fixing dates: each fixing is
                // moved by the effective shift to get the start, then by the tenor to get the end.
                // After calendar adjustment these can differ from the leg's own accrual dates.
                var effShift = sched.EffShift();
                var fixSched = ScheduleCalculator.FixingSchedule(accS2, effShift, sched.Calendar(), bsd);
                var cal = cmsq.Index().GetCalendar();
                var rl = sched.Tenor();
                indexAccS = new Date[nFlt];
                indexAccE = new Date[nFlt];
                for (int i = 0; i < nFlt; i++)
                {
                    indexAccS[i] = cal.Advance(fixSched[i], effShift, bsd, false);
                    indexAccE[i] = cal.Advance(indexAccS[i], rl, bsd, false);
                }

                // Ratio of leg accrual to index year fraction, which is 1 when both periods match.
                // For example, 0.2556 over 0.25 gives 1.0222.
                fltRatioAcc = new double[nFlt];
                for (int i = 0; i < nFlt; i++)
                    fltRatioAcc[i] = accAcc[i] / dayCount.YearFraction(indexAccS[i], indexAccE[i]);
            }
            else
                throw new System.Exception("Wrong quote type in CMS model index");

        }
    }
}
