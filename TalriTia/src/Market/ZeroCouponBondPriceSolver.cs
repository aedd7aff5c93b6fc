namespace TalriTia.Market
{
    using TalriTia.Market.Quotes;
    using TalriTia.ClosedForms;

    /// <summary>Zero coupon bond solver.</summary>
    public class ZeroCouponBondPriceSolver: QuoteSolver
    {
        private PillarZeroCurve discCurve;      // trial discount curve

        /// <summary>
        /// True when the settlement shift is zero days. Solve then uses 1.0 instead of a curve
        /// lookup.
        /// </summary>
        private bool isExact;                   // zero time discount
        private bool isPillar;                  // is a Pillar?
        private int idxPillar;                  // index of the settlement date pillar's date
        protected Date settDate;                // settlement date

        public ZeroCouponBondPriceSolver(double q, Date curveDate, ZeroCouponBondPrice instrument) : base(q)
        {
            if (curveDate >= instrument.Maturity)
            {
                throw new System.Exception("Matured bond included in yield curve");
            }

            this.Pillar = instrument.Maturity;
            Period settShift = instrument.SettShift;
            this.isExact = settShift == new Period("0D");
            // The settlement date is the curve date advanced by the settlement shift on the
            // instrument's calendar.
            this.settDate = instrument.Calendar().Advance(curveDate,
                    settShift,
                    instrument.BSD,
                    false);
        }

        /// <summary>It captures whether it's a pillar and at what index.</summary>
        public override void SetCurvePillars(Date[] pillarDate)
        {
            this.isPillar = pillarDate.Contains(this.settDate, out this.idxPillar);
        }

        /// <summary>We solve based on the quote as the discounted price.</summary>
        override public double Solve(double[] pillarDF)
        {
            double dfs = this.isExact ? 1.0 :
                Bootstrapper.PickDiscountFactor(this.settDate,
                                                this.discCurve,
                                                pillarDF,
                                                this.isPillar,
                                                this.idxPillar);

            // The price is paid at settlement, so DF(maturity) = price * DF(settlement). Example:
            // price 0.97 and DF(settlement) 0.9998 give ≈ 0.96981.
            return this.quote * dfs;
        }

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        override public void SetTrialCurve(PillarZeroCurve trialCurve)
        {
            this.discCurve = trialCurve;
        }

        protected void SetQuote(double q)
        {
            this.quote = q;
        }
    }

    /// <summary>Zero coupon bond yield solver.</summary>
    public class ZeroCouponBondYieldSolver: ZeroCouponBondPriceSolver
    {
        public ZeroCouponBondYieldSolver(double q, Date curveDate, ZeroCouponBondYield instrument)
            : base(q, curveDate, instrument)
        {
            double yield;
            if (instrument.Compounding == "Simple")
            {
                // The base constructor has already set settDate and Pillar, and this.quote still
                // holds the yield at this point.
                yield = this.quote * instrument.DayCount.YearFraction(this.settDate, this.Pillar);
                // Simple compounding turns the yield into a price, which then replaces the yield
                // as the quote. Example: 0.04 over 0.5 years gives 1 / 1.02 ≈ 0.98039.
                yield = 1.0 / (1.0 + yield);
            }
            else
            {
                throw new System.Exception("Compounding type not supported");
            }

            this.SetQuote(yield);
        }
    }
}
