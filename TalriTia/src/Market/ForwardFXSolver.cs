namespace TalriTia.Market
{
    using TalriTia.Market.Quotes;

    /// <summary>Foreign exchange solver.</summary>
    public class ForwardFXSolver: QuoteSolver
    {
        private PillarZeroCurve crossCurve;     // known discounting curve of the crossing currency
        private PillarZeroCurve solvingCurve;   // solving trial discounting curve of the single currency

        /// <summary>FORWARD_FX</summary>
        private string term;
        private bool bySwapPoints;
        private bool solveForBase;              // whether the solving curve is the based or the underlying/crossing one

        /// <summary>SPOT_FX</summary>
        private Date spotDate;
        private Date nearDate;

        private bool isSpotPillar;
        private bool isNearPillar;
        private int idxSpotPillar;
        private int idxNearPillar;
        private double spot;

        private double cachePillar;
        private double cacheNear;

        public ForwardFXSolver(double q, Date curveDate, ForwardFX instrument,
                               double spotFX, string curveCcy, string curveCrossCcy,
                               PillarZeroCurve crossCurve_) : base(q)
        {
            // With swap points the quote is added to the forward at the near date. Otherwise the
            // quote is the outright forward.
            this.bySwapPoints = instrument.BySwapPoints();

            Calendar calendar = instrument.GetCalendar();
            SpotFX spotQuote = instrument.SpotQuote();
            BusinessDayConvention bsd = spotQuote.BSD;

            // Currency pair, effective date and underlying term for such parity
            this.term = instrument.Term;

            // F(0,t) = S(0,t) * P_f(0,t) / P_d(0,t)
            // For instance,
            //   EUR/USD where EUR is the underlying currency, USD is the based currency / numeraire
            //   The spot date is the date on which the final trade settles.  It is code dependent and
            //   corresponds to the 'Settlement time' in SWIFT38.
            //   i.e., 'SPOT_FX' : {'GBP' : '2D', 'USD' : '2D', 'EUR' : '2D', 'CAD' : '1D', 'JPY' : '2D'}

            this.spotDate = calendar.Advance(
                    curveDate, spotQuote.SettlementTime, bsd, false);

            // Near date represents the length of the underlying term.
            if (this.term == "ON")
            {
                // Overnight: The value date is curve date, next published date is one day after.
                nearDate = curveDate;
                // ON and TN start before the spot date, so their near-date ratio to the spot-date
                // discount factor can exceed 1.
                Pillar = calendar.Advance(
                        curveDate, new Period("1D"), bsd, false);
            }
            else if (this.term == "TN")
            {
                // TomorrowNext: The value date is one day after, next published date is two days after.
                nearDate = calendar.Advance(
                        curveDate, new Period("1D"), bsd, false);
                Pillar = calendar.Advance(
                        curveDate, new Period("2D"), bsd, false);
            }
            else if (this.term == "SN")
            {
                // SpotNext: The value date is the spot date, next published date is one day after.
                nearDate = spotDate;
                Pillar = calendar.Advance(
                        spotDate, new Period("1D"), bsd, false);
            }
            else
            {
                // Standard: The value date is the spot date
                nearDate = spotDate;
                // Any other term is parsed as a Period and counted from the spot date.
                Pillar = calendar.Advance(
                        spotDate, new Period(term), bsd, false);
            }

            // Discount curve calibration
            string baseCurrency = spotQuote.BaseCurrency;
            string underlyingCurrency = instrument.Currency;

            this.crossCurve = crossCurve_;
            this.spot = spotFX;

            // If the curve currency matches the based currency then the solver
            // must invert the currency i.e. solve for base.
            if (curveCcy == underlyingCurrency && curveCrossCcy == baseCurrency)
            {
                // The instrument's currency pair must match the curve pair in one orientation or
                // the other. Any other pair throws.
                this.solveForBase = false;
            }
            else if (curveCcy == baseCurrency && curveCrossCcy == underlyingCurrency)
            {
                this.solveForBase = true;
            }
            else
            {
                throw new System.Exception("Invalid forward FX currency pair " + baseCurrency + "/" + underlyingCurrency +
                    " against curve pair " + curveCrossCcy + "/" + curveCcy);
            }

            // Cache
            this.cachePillar = this.crossCurve.P(this.Pillar) / this.crossCurve.P(this.spotDate);
            // The cross curve is known, so its ratios to the spot date are fixed for all
            // iterations. Later changes to that curve are not seen here.
            this.cacheNear = this.crossCurve.P(this.nearDate) / this.crossCurve.P(this.spotDate);
        }

        /// <summary>Solve step</summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        override public double Solve(double[] pillarDF)
        {
            if (this.bySwapPoints)
            {   // as in TOM, SPO
                // Outright forward = forward at the near date + points. The points are in the same
                // units as the spot rate.
                return SolveForward(pillarDF, this.NearForward(pillarDF) + this.quote);
            }
            else
            {   // as in 5Y
                return SolveForward(pillarDF, this.quote);
            }
        }

        /// <summary>Given the forward</summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        private double SolveForward(double[] pillarDF, double fwd)
        {
            double dfs = Bootstrapper.PickDiscountFactor(this.spotDate, this.solvingCurve,
                                              pillarDF, this.isSpotPillar, this.idxSpotPillar);

            // All discount factors are taken relative to the spot date. Example: spot 1.10,
            // forward 1.12, cachePillar 0.98 and DF(spot) 0.999 give ≈ 0.99682 when solving for
            // base and ≈ 0.96154 otherwise.
            return this.solveForBase
                ? fwd / this.spot * this.cachePillar * dfs
                : this.spot / fwd * this.cachePillar * dfs;
        }

        private double NearForward(double[] pillarDF)
        {
            double dfs = Bootstrapper.PickDiscountFactor(this.spotDate, this.solvingCurve,
                                              pillarDF, this.isSpotPillar, this.idxSpotPillar);
            double dfn = Bootstrapper.PickDiscountFactor(this.nearDate, this.solvingCurve,
                                              pillarDF, this.isNearPillar, this.idxNearPillar)
                                              / dfs;

            // Inverts SolveForward at the near date, giving the forward implied by the current
            // trial discount factors.
            return this.solveForBase
                ? this.spot * dfn / this.cacheNear
                : this.spot * this.cacheNear / dfn;
        }

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        override public void SetTrialCurve(PillarZeroCurve trialCurve)
        {
            this.solvingCurve = trialCurve;
        }

        /// <summary>It captures whether it's a pillar and at what index.</summary>
        public override void SetCurvePillars(Date[] pillarDate)
        {
            isSpotPillar = pillarDate.Contains(this.spotDate, out this.idxSpotPillar);
            // The pillar flags are set here, so this must run before the first Solve.
            isNearPillar = pillarDate.Contains(this.nearDate, out this.idxNearPillar);
        }
    }
}
