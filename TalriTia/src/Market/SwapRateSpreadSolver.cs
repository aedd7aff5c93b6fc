namespace TalriTia.Market
{
    using TalriTia.Market.Quotes;

    /// <summary>Bootstrapping solver for a spread interest rate swap.</summary>
    /// <remarks>Assumes that the notional legs are flat and the floating legs are based on two known zero curves.  Single fixed leg.</remarks>
    /// Two legs	: 1) spread leg, known floating rates, index1 less spread converted to fixed payments for bootstrapping
    ///               purpose.
    ///               2) known floating rates (cache values), index2 with set date
    ///
    /// Process:	: Compute 1) floating coupon for the unknown; discount curve DF in use imply discount factors.
    ///               The additional spread schedules are assumed to simply adjust the coupon without changing payment dates.
    ///               It tries to find the coupon for the floating leg that makes the two legs equal in value, given two
    ///               known zero curves.  When the spread index is known, the unknown becomes the free index coupons
    ///               in place of the spread coupons.
    /// Caveat!		: each schedule's accrual times must be consistent with the corresponding pay date, which is the case
    ///               if one uses the day counters as specified by the conventions.
    public class SwapRateSpreadSolver: QuoteSolver
    {
        /// <summary>
        /// When true, the first period of each floating leg uses the stored index value instead of
        /// a projected forward.
        /// </summary>
        private bool firstIndexFixed;       // first index known at curveDate or not (to be calculated)
        private double firstIndex1;         // value of index, if known at curveDate, 0 otherwise
        private double firstIndex2;

        /// <summary>
        /// Discounting and the leg-2 projection are fixed. Only projCurve1 follows the trial curve.
        /// </summary>
        private PillarZeroCurve discCurve;  // discount zero curve
        private PillarZeroCurve projCurve1; // projecting curve for the spread-adjusted (to be calculated) floating leg
        private PillarZeroCurve projCurve2; // projecting curve for the known floating leg

        /// <summary>Schedule of the fixed legs (with spread on leg 1 only)</summary>
        private int numberFixCashFlows;
        private Date[] accSFix;
        private Date[] accEFix;
        private Date[] payFix;
        private double[] accFix;

        /// <summary>Schedule of the adjusted floating leg (unknown to be solved)</summary>
        private int numberFltCashFlows1;
        private Date[] accSFlt1;
        private Date[] accEFlt1;
        private Date[] payFlt1;
        private double[] accFlt1;
        private double[] accIndex1;

        private bool[] isAccSFltPillar1;
        private bool[] isAccEFltPillar1;
        private int[] idxAccSFltPillar1;
        private int[] idxAccEFltPillar1;

        /// <summary>Schedule of the single known (cached) floating leg on leg 2</summary>
        private int numberFltCashFlows2;
        private Date[] accSFlt2;
        private Date[] accEFlt2;
        private Date[] payFlt2;
        private double[] accFlt2;
        private double[] accIndex2;
        private double cacheAnnuity;

        private double cachePvflt2;
        private double[] cacheDF1;

        public SwapRateSpreadSolver(double q, Date curveDate, SwapRateSpread instrument,
                                    bool firstIndexFixed_,
                                    PillarZeroCurve discCurve_,
                                    PillarZeroCurve projCurve2_) : base(q)
        {
            firstIndexFixed = firstIndexFixed_;
            firstIndex1 = firstIndexFixed ? instrument.Index1().GetCurrentValue() : 0.0;
            firstIndex2 = firstIndexFixed ? instrument.Index2().GetCurrentValue() : 0.0;
            this.discCurve = discCurve_;
            this.projCurve2 = projCurve2_;

            // Schedules for the fixed legs, with spread applied to fixed leg only
            IRSScheduler schedule = instrument.Swap1Scheduler();
            // Solve multiplies the quote by the annuity of this fixed schedule.
            schedule.FixedLegSchedule(curveDate, instrument.Term, out accSFix, out accEFix, out payFix, out accFix);
            numberFixCashFlows = accSFix.Length;

            // Schedule for the adjusted floating leg with spread built in in the fixed legs,
            // reset on schedule.GeneratorID leg
            schedule.FloatLegSchedule(curveDate, instrument.Term, out accSFlt1, out accEFlt1, out payFlt1, out accFlt1);
            numberFltCashFlows1 = accSFlt1.Length;

            // Underlying index for adjusted floating leg
            // Accrual factors, can be calculated at the starting stage
            DayCounter dayCounter = instrument.Index1().DayCount();
            accIndex1 = new double[numberFltCashFlows1];
            for (int i = 0; i < numberFltCashFlows1; ++i)
            {
                // Index accruals use the index day counter, which may differ from the leg's own
                // accrual fractions in accFlt1.
                accIndex1[i] = dayCounter.YearFraction(accSFlt1[i], accEFlt1[i]);
            }

            // Building the known, cache floating leg, for swap-leg-2
            // Leg1 must be consistent between spread swap leg1 and standard swap leg1
            IRSScheduler schedule2 = instrument.Swap2Scheduler();
            // Both swaps must share the same leg-1 generator, otherwise construction throws.
            if (schedule2.Leg1GeneratorID != schedule.Leg1GeneratorID)
                throw new System.Exception("Inconsistent fixed legs in swap rate spread");

            // Resets on schedule1 or schedule2
            schedule2.FloatLegSchedule(curveDate, instrument.Term, out accSFlt2, out accEFlt2, out payFlt2, out accFlt2);
            numberFltCashFlows2 = accSFlt2.Length;

            // Underlying index for known floating leg on leg 2
            // Accrual factors, can be calculated at the starting stage
            dayCounter = instrument.Index2().DayCount();
            accIndex2 = new double[numberFltCashFlows2];
            for (int i = 0; i < numberFltCashFlows2; ++i)
            {
                accIndex2[i] = dayCounter.YearFraction(accSFlt2[i], accEFlt2[i]);
            }

            // Pillar
            Pillar = accEFlt1.Back();

            // Cached annuity
            this.cacheAnnuity = 0.0;
            for (int i = 0; i < numberFixCashFlows; ++i)
            {
                // The fixed-leg annuity on the discount curve does not depend on the trial curve,
                // so it is computed once.
                this.cacheAnnuity += discCurve.P(payFix[i]) * accFix[i];
            }

            // Cached PV of the known floating leg
            this.cachePvflt2 = 0.0;

            for (int i = 0; i < this.numberFltCashFlows2; ++i)
            {
                double dfs = this.discCurve.P(this.payFlt2[i]);
                double fwd;
                if (this.firstIndexFixed && i == 0)
                {
                    fwd = this.firstIndex2;
                }
                else
                {
                    double ds = this.projCurve2.P(this.accSFlt2[i]);
                    double de = this.projCurve2.P(this.accEFlt2[i]);
                    // Simple forward from projection ratios. Example: 0.99 and 0.98 over 0.5 years
                    // give (0.99 / 0.98 - 1) / 0.5 ≈ 0.020408.
                    fwd = (ds / de - 1.0) / this.accIndex2[i];
                }
                // The leg-2 PV is computed once, so later changes to projCurve2 or discCurve are
                // not seen.
                this.cachePvflt2 += dfs * fwd * this.accFlt2[i];
            }

            // Cached vector of adjusted floating leg discount factors
            cacheDF1 = new double[numberFltCashFlows1];
            for (int i = 0; i < numberFltCashFlows1; ++i)
            {
                // The leg-1 payment discount factors likewise stay fixed across iterations.
                cacheDF1[i] = discCurve.P(payFlt1[i]);
            }
        }

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        public override void SetTrialCurve(PillarZeroCurve trialcurve)
        {
            // Only the leg-1 projection follows the trial curve.
            this.projCurve1 = trialcurve;
        }

        /// <summary>We solve based the spread-adjusted compounding expression base on the floating leg at leg 1.</summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        /// <remark>Assumes that the notional legs are flat and the leg 1 is based on a known zero curve</remark>
        public override double Solve(double[] pillarDF)
        {
            double pvflt1 = 0.0;
            double flt;

            for (int i = 0; i < this.numberFltCashFlows1 - 1; ++i)
            {
                double dfs = this.cacheDF1[i];
                double fwd;
                if (this.firstIndexFixed && i == 0)
                {
                    fwd = this.firstIndex1;
                }
                else
                {
                    // Leg-1 forwards read pillar values from the vector where available and
                    // interpolate on the trial curve otherwise.
                    double ds = Bootstrapper.PickDiscountFactor(this.accSFlt1[i], this.projCurve1,
                                                      pillarDF, this.isAccSFltPillar1[i], this.idxAccSFltPillar1[i]);
                    double de = Bootstrapper.PickDiscountFactor(this.accEFlt1[i], this.projCurve1,
                                                      pillarDF, this.isAccEFltPillar1[i], this.idxAccEFltPillar1[i]);
                    fwd = (ds / de - 1.0) / this.accIndex1[i];
                }
                pvflt1 += dfs * fwd * this.accFlt1[i];
            }

            // Equalise the two legs to unsolve the unknown adjusted coupon
            flt = (this.quote * this.cacheAnnuity + this.cachePvflt2 - pvflt1)
                / this.cacheDF1.Back() / this.accFlt1.Back();

            // Compound the unknown f_n as part of the adjusted floating leg
            return Bootstrapper.PickDiscountFactor(this.accSFlt1.Back(), this.projCurve1,
                                             pillarDF, this.isAccSFltPillar1.Back(), this.idxAccSFltPillar1.Back())
            / (1.0 + flt * this.accIndex1.Back());
        }

        /// <summary>It captures whether it's a pillar and at what index for tfloating leg 1</summary>
        public override void SetCurvePillars(Date[] pillarDate)
        {
            // Must run before Solve, which reads these arrays.
            isAccSFltPillar1 = new bool[numberFltCashFlows1];
            isAccEFltPillar1 = new bool[numberFltCashFlows1];
            idxAccSFltPillar1 = new int[numberFltCashFlows1];
            idxAccEFltPillar1 = new int[numberFltCashFlows1];
            for (int i = 0; i < numberFltCashFlows1; i++)
            {
                // Start dates may be pillars. The last end date is this solver's own pillar, so it
                // is always interpolated from the trial curve.
                isAccSFltPillar1[i] = pillarDate.Contains(accSFlt1[i], out idxAccSFltPillar1[i]);
                if (i < numberFltCashFlows1 - 1)
                {
                    isAccEFltPillar1[i] = pillarDate.Contains(accEFlt1[i], out idxAccEFltPillar1[i]);
                }
                else
                {
                    isAccEFltPillar1[i] = false;
                    this.idxAccEFltPillar1[i] = 0;
                }
            }
        }
    }

    /// <summary>General spread swap rate solver on a primary leg that is based on a Libor projection.</summary>
    public class LiborSwapRateSolver: SwapRateSolver
    {
        public LiborSwapRateSolver(double q, Date curveDate, SwapRate instrument,
                                   bool firstIndexFixed_, bool isDual_,
                                   PillarZeroCurve discCurve_)
            : base(q, curveDate, instrument, firstIndexFixed_, isDual_, discCurve_)
        {
            // Pillar is reassigned after UseIndexDates, so in the dual case it follows the
            // floating accrual end dates in force after that call.
            this.UseIndexDates(instrument);

            if (isDual_)
            {   // Matured at the index's payment date
                this.Pillar = this.accEFlt.Back();
            }

        }
    }

    /// <summary>General spread swap rate solver on a primary leg that is based on an OIS projection.</summary>
    public class OISRateSolver: SwapRateSolver
    {
        /// <summary>
        /// No discount curve is passed and isDual is false. SetTrialCurve therefore makes the trial
        /// curve both the discounting and the projection curve.
        /// </summary>
        public OISRateSolver(double q, Date curveDate, SwapRate instrument,
                             bool firstIndexFixed_)
            : base(q, curveDate, instrument, firstIndexFixed_, false, null)
        {
        }
    }

    /// <summary>General spread swap rate solver.</summary>
    /// <remarks>Assumes that the notional legs are flat and the floating legs are based on two known zero curves.
    /// Two legs	: 1) fixed legs, 2) floating legs
    /// Process:	: Compute 1) fixed rate of leg 1; discount curve in use imply discount factors.
    ///               2) floating coupon of leg 2; maybe using a spread schedule to adjust individual coupon via
    ///               leg1 adj, where leg1 fixed reference is preset
    ///               It tries to find the coupon for the floating leg that makes the two legs equal in value, given two
    ///               known zero curves.  When the spread index is known, the unknown becomes the free index coupons
    ///               in place of the spread coupons.
    /// Caveat!		: each schedule's accrual times must be consistent with the corresponding pay date, which is the case
    ///               if one uses the day counters as specified by the conventions; if the last pay dates of fixed and
    ///               floating legs match, one can make do with one leg being discount and projection curve at the same
    ///               time.
    public abstract class SwapRateSolver: SwapFixFloatSolver
    {
        private bool isDual;                    // is the primary leg projected by the discounting curve, otherwise is projected by his own curve
        private PillarZeroCurve discCurve;      // discounting curve
        private double cacheAnnuity;            // cache for the annuity, that does not change w.r.t. the trial curve
        private double[] cacheDiscountFactor;   // cache for the floating leg discount factor dates, that does not change w.r.t. the trial curve

        public SwapRateSolver(double q, Date curveDate, SwapRate instrument,
                              bool firstIndexFixed_, bool isDual_, PillarZeroCurve discCurve_)
            : base(q, curveDate, instrument, firstIndexFixed_)
        {
            this.isDual = isDual_;
            this.discCurve = discCurve_;

            // Check on the schedules for payment dates to match
            if (this.payFix.Back() != this.payFlt.Back())
            {
                // The last fixed and floating payments must fall on the same date, otherwise
                // construction throws.
                throw new System.Exception("Mismatch in schedules in swap bootstrap");
            }

            // Dual: the unknown is the projection DF at the last float accrual end. Single curve:
            // it is the DF at the last fixed payment date.
            if (isDual)
            {   // Matured at the index's payment date
                this.Pillar = this.accEFlt.Back();
            }
            else
            {   // Matured at the final leg payment date
                this.Pillar = this.payFix.Back();
            }

            // With a separate discount curve, the annuity and the floating payment DFs do not
            // depend on the trial curve, so they are computed once.
            if (isDual)
            {   // Discount factors do not change during the trial calculations
                this.cacheAnnuity = 0.0;
                for (int i = 0; i < this.numberFixCashFlows; ++i)
                {
                    this.cacheAnnuity += this.discCurve.P(this.payFix[i]) * this.accFix[i];
                }

                this.cacheDiscountFactor = new double[this.numberFltCashFlows];
                for (int i = 0; i < this.numberFltCashFlows; ++i)
                {
                    this.cacheDiscountFactor[i] = this.discCurve.P(this.payFlt[i]);
                }
            }
        }

        /// <summary>We solve based on the PV equality as function of the last discount factor, in the works with
        /// the floating leg being indexed based on instrument's schedule for primary leg.
        ///
        /// The coding structure handles both notional, as in dual-curve setup or single-curve setup.  In the latter case,
        /// the some steps may also contemplate whether the payment date equals the last accrual date so that the
        /// formula is one step instead of two steps as in the dual-curve setup.
        /// Therefore, the current solver scheme may also be used in the single-curve setup, provided that distinction is
        /// already made at the time of instantiating the solver via the SwapSolver.  Otherwise, the transposed solver
        /// should always be used assuming last accrual/indexing date matches payment date, as this is true in any practical
        /// situations.
        /// </summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        public override double Solve(double[] pillarDF)
        {
            // Summing the fixed legs' PV contribution
            double anf = 0.0;
            // In the single-curve case discCurve is the trial curve assigned in SetTrialCurve.
            if (isDual)
            {
                anf = this.cacheAnnuity;
            }
            else
            {
                for (int i = 0; i < this.numberFixCashFlows; ++i)
                {
                    double dfi = Bootstrapper.PickDiscountFactor(this.payFix[i], this.discCurve,
                                                       pillarDF, this.isPayFixPillar[i], this.idxPayFixPillar[i]);
                    anf += dfi * this.accFix[i];
                }
            }

            // Summing the floating legs except the last one, whose discount factor and index are not
            // yet knowned, with last index being unknown implicitly.
            double flt = 0.0;
            // Covers every floating period except the last, which carries the unknown.
            for (int i = 0; i < this.numberFltCashFlows - 1; ++i)
            {
                double dfs;
                if (isDual)
                    dfs = cacheDiscountFactor[i];
                else
                    dfs = Bootstrapper.PickDiscountFactor(this.payFlt[i], this.discCurve,
                                                    pillarDF, this.isPayFltPillar[i], this.idxPayFltPillar[i]);

                double fwd;
                // The stored first index replaces the projected forward for the first period.
                if (this.firstIndexFixed && i == 0)
                {
                    fwd = this.firstIndex;  // Fixed index definition
                }
                else
                {
                    // Forward rate definition
                    double ds = Bootstrapper.PickDiscountFactor(this.accSFlt[i], this.projCurve,
                                                      pillarDF, this.isAccSFltPillar[i], this.idxAccSFltPillar[i]);
                    double de = Bootstrapper.PickDiscountFactor(this.accEFlt[i], this.projCurve,
                                                      pillarDF, this.isAccEFltPillar[i], this.idxAccEFltPillar[i]);
                    fwd = (ds / de - 1.0) / this.accIndex[i];
                }

                flt += dfs * fwd * this.accFlt[i];
            }

            double dfn;
            if (isDual)
            {
                // Last forward = (quote * annuity - float PV) / (DF_pay,n * acc_n), then DF_e =
                // DF_s / (1 + fwd * accIndex_n). Example: quote 0.03, annuity 4.5, float PV 0.10,
                // DF_pay 0.85 and accruals of 1 give fwd ≈ 0.041176 and DF_e = DF_s / 1.041176.
                dfn = Bootstrapper.PickDiscountFactor(this.accSFlt.Back(), this.projCurve,
                                          pillarDF, this.isAccSFltPillar.Back(), this.idxAccSFltPillar.Back())
                                       / (1.0 + (this.quote * anf - flt) / this.cacheDiscountFactor.Back() / this.accFlt.Back() * this.accIndex.Back());
            }
            else
            {
                if (this.payDelay.length() == 0)
                {
                    // Imply the last discount factor based on the two legs being equal in value
                    // The floating leg discount factor is calculated as the product of the compounded last index accrual
                    // and the last index specified accrual end discount factor.
                    double dfs = Bootstrapper.PickDiscountFactor(this.accSFlt.Back(), this.projCurve,
                                                   pillarDF, this.isAccSFltPillar.Back(), this.idxAccSFltPillar.Back());
                    double dfe = Bootstrapper.PickDiscountFactor(this.accEFlt.Back(), this.projCurve,
                                                   pillarDF, this.isAccEFltPillar.Back(), this.idxAccEFltPillar.Back());
                    // The payment DF is always interpolated from the trial curve. If the last pay
                    // date equals the last accrual end and both accruals are equal, this reads
                    // DF_n = DF_s - (quote * annuity - float PV).
                    dfn = Bootstrapper.PickDiscountFactor(this.payFlt.Back(), this.discCurve,
                                                          pillarDF, false, 0) / dfe * dfs
                    + (flt - this.quote * anf) * this.accIndex.Back() / this.accFlt.Back();
                }
                else
                {
                    //  Imply the last discount factor based on the two legs being equal in value
                    // The floating leg discount factor is calculated as the product of the compounded last index accrual
                    // discount factor and the inferred fixed rate maturity's discount factor.
                    double dfs = Bootstrapper.PickDiscountFactor(this.accSFlt.Back(), this.projCurve,
                                                   pillarDF, this.isAccSFltPillar.Back(), this.idxAccSFltPillar.Back());
                    double dff = Bootstrapper.PickDiscountFactor(this.payFix.Back(), this.projCurve,
                                                   pillarDF, false, 0);
                    // With a payment delay, the last forward is implied using the DF at the last
                    // fixed pay date, which is also the last float pay date.
                    double dFwd = (this.quote * anf - flt) / (dff * this.accFlt.Back());
                    double dfe = Bootstrapper.PickDiscountFactor(this.accEFlt.Back(), this.projCurve,
                                                   pillarDF, this.isAccEFltPillar.Back(), this.idxAccEFltPillar.Back());
                    dfn = dfs / (1.0 + dFwd * this.accIndex.Back()) * dff / dfe;
                }
            }

            return dfn;
        }

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        override public void SetTrialCurve(PillarZeroCurve trialCurve)
        {
            this.projCurve = trialCurve;

            // In the single-curve case the fixed leg and the float payments are discounted on the
            // trial curve too.
            if (!isDual)
            {
                discCurve = trialCurve;
            }
        }
    }
}
