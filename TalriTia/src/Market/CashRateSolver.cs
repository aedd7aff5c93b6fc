namespace TalriTia.Market
{
    using TalriTia.Market.Quotes;

    /// <summary>Cash deposit bootstrapping solver.  The solver does not actually need the full discount factor
    /// structure, for it only needs the discount factor at the effective date.  This makes it possible to strip this rate
    /// independently from the other instruments in a sequence.</summary>
    public class CashRateSolver: QuoteSolver
    {
        private PillarZeroCurve curve;      // trial zero curve
        private Date effDate;               // effective date
        private double accrual;             // accrual factor
        /// <summary>
        /// Set only when isExact, and Solve reads it only in that case.
        /// </summary>
        private double cache;               // cache for singleton solver using the existing value in the curve
        private bool isExact;               // equality of curveDate and effDate
        public CashRateSolver(double q, Date curveDate, CashRate instrument) : base(q)
        {
            Calendar calendar = instrument.GetCalendar();
            BusinessDayConvention bsd = instrument.BSD();
            Period term = instrument.Term;
            DayCounter dayCount = instrument.DayCount();

            // Effective date calculated from the curve date plus effShift
            effDate = calendar.Advance(
                    curveDate,
                    instrument.EffShift(),
                    bsd,
                    false);

            // Maturity date of the cash leg based on effective date
            Pillar = calendar.Advance(
                    effDate,
                    term,
                    bsd,
                    false);

            // Accrual factor of the cash leg
            this.accrual = dayCount.YearFraction(effDate, Pillar);

            // For first cash rate where curveDate = effDate
            this.isExact = curveDate == effDate;
            // With the effective date on the curve date, DF(eff) is 1 and the result never
            // changes. Example: rate 0.03 over accrual 0.25 gives 1 / 1.0075 ≈ 0.99256.
            if (isExact)
            {
                cache = 1.0 / (1.0 + q * accrual);
            }
        }

        /// <summary>We solve based on the simple solution for a cash deposit rate</summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        override public double Solve(double[] pillarDF)
        {
            // DF(eff) always comes from the trial curve, even when the effective date is a pillar.
            return this.isExact ?
                this.cache :
                (this.curve.P(this.effDate) / (1.0 + quote * accrual));
        }

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        override public void SetTrialCurve(PillarZeroCurve trialCurve)
        {
            this.curve = trialCurve;
        }
    }
}
