namespace TalriTia.Market
{
    using TalriTia.Market.Quotes;
    using TalriTia.ClosedForms;

    /// <summary>FRA solver.</summary>
    public class FRASolver: QuoteSolver
    {
        private PillarZeroCurve curve;     // trial zero curve
        protected Date fixDate;            // fixing date
        protected double accrual;          // accrual factor to maturity

        private bool isFixPillar;
        private int idxFixPillar;

        /// <summary>
        /// Used by FuturesSolver, which sets fixDate, accrual and Pillar itself.
        /// </summary>
        public FRASolver(double q) : base(q)
        {
        }

        public FRASolver(double q, Date curveDate, FRA instrument) : base(q)
        {
            Calendar calendar = instrument.GetCalendar();
            FRAScheduler quote = instrument.Scheduler();
            BusinessDayConvention bsd = quote.BSD;
            Period term = instrument.Term;
            DayCounter dayCounter = quote.DayCount;

            // Effective date
            Date effDate = calendar.Advance(curveDate, quote.EffShift,
                                                bsd, false);

            Period tenor = quote.Tenor;

            // Maturity of the FRA based on the effDate
            Pillar = calendar.Advance(effDate, term,
                                                bsd, false);

            // Effective date of the FRA based on the maturity date and tenor
            // Notice the adjustment step following unadjusted calculation.
            Period tt = term - tenor;
            // The fixing date and the maturity are each advanced from the effective date, so each
            // gets its own business-day adjustment. Example: term 6M and tenor 3M give a period
            // from 3M to 6M.
            this.fixDate = calendar.Advance(effDate, tt,
                                                bsd, false);

            // Accrual based on the effective date to maturity
            this.accrual = dayCounter.YearFraction(fixDate, Pillar);
        }

        /// <summary>We solve based simple compounding across the FRA schedule factoring in the convexity if any.</summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        override public double Solve(double[] pillarDF)
        {
            // DF(maturity) = DF(fix) / (1 + rate * accrual). Example: rate 0.04 over 0.25 divides
            // DF(fix) by 1.01.
            return Bootstrapper.PickDiscountFactor(this.fixDate,
                                                    this.curve,
                                                    pillarDF,
                                                    this.isFixPillar,
                                                    this.idxFixPillar) / (1.0 + quote * this.accrual);
        }

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        override public void SetTrialCurve(PillarZeroCurve trialCurve)
        {
            this.curve = trialCurve;
        }

        /// <summary>It captures whether it's a pillar and at what index.</summary>
        public override void SetCurvePillars(Date[] pillarDate)
        {
            this.isFixPillar = pillarDate.Contains(this.fixDate, out this.idxFixPillar);
        }
    }
}
