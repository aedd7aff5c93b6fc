namespace TalriTia.Market
{
    using System;
    using TalriTia.Market.Quotes;

    /// <summary>Bond curve bootstrapping.</summary>
    public class BondCurve: NumericalYieldCurve
    {
        /// <summary>
        /// Number of bootstrap iterations used by the last calibration. Only the out parameter of
        /// Bootstrap writes it.
        /// </summary>
        private int lastIter;

        /// <summary>
        /// Recalibrates only when NeedsCalibration allows it. Bootstrap adds the shift to a local
        /// array, so previousQuote keeps unshifted values and repeated calibrations do not pile up
        /// the shift.
        /// </summary>
        public override void Calibrate(Date curveDate)
        {
            // Bootstrapping only when relevant
            if (this.NeedsCalibration(curveDate))
            {
                // Actual quote value after shift
                for(int i = 0; i < this.numberQuotes; ++i)
                {
                    // Captures the current, unshifted quote values.
                    previousQuote[i] = quoteList[i].GetCurrentValue();
                }

                // Outputs come back in maturity order, not input order. pillarDates and
                // pillarDiscounts line up with each other but not with quoteList.
                Bootstrap(this.quoteList,
                          this.previousQuote,
                          this.shift,
                          curveDate,
                          this.MaxIter,
                          this.Accuracy,
                          this.InterpolationType,
                          out this.pillarDates,
                          out this.pillarDiscounts,
                          out this.lastIter);

                // Updates the zero curve
                this.zeroCurve = PillarZeroCurveFactory.Get(pillarDates,
                                                              pillarDiscounts,
                                                              curveDate,
                                                              this.InterpolationType);

                // Counts completed calibrations.
                calibrationIdx++;
            }
        }

        /// <summary>Finds discount factors for a bond curve based on market quotes.</summary>
        /// <param name="mktQuote">Array of market quotes</param>
        /// <param name="originalQuote">Quote values before overnight shifts</param>
        /// <param name="shift">Overnight shifts to capture the brunt of the moves overnight</param>
        /// <param name="curveDate">Date of the curve</param>
        /// <param name="maxIter">Maximum number of iterations</param>
        /// <param name="accuracy">Target accuracy</param>
        /// <param name="interpolationType">Interpolation type</param>
        /// <param name="quoteDate">Output: date for ordered quotes</param>
        /// <param name="df">Output: bootstrapped discound factors</param>
        /// <param name="iter">Output: number of iterations</param>
        private void Bootstrap
            (InterestRateQuote[] mktQuote,
             double[] originalQuote,
             double[] shift,
             Date curveDate,
             int maxIter,
             double accuracy,
             string interpolationType, // name of the zero curve
             out Date[] quoteDate,
             out double[] df,
             out int iter)
        {
            int nQuote = mktQuote.Length;

            // Solvers
            if (originalQuote.Length != nQuote || shift.Length != nQuote)
            {
                // All three arrays are indexed by the same quote position, so their lengths must
                // agree before any solver is built.
                throw new Exception("Invalid sizes in bond curve bootstrap");
            }

            var trialQuote = new double[nQuote];
            var solver = new QuoteSolver[nQuote];
            for (int i = 0; i < nQuote; ++i)
            {
                // Type strings are compared exactly. Any other value, null included, falls through
                // to the throw below.
                var quoteType = mktQuote[i].Type;

                // Actual values
                trialQuote[i] = originalQuote[i] + shift[i];

                // Solver, based on the quote type
                if (quoteType == "CouponBondPrice")
                    solver[i] = new CouponBondPriceSolver(trialQuote[i],
                                                          curveDate,
                                                          (CouponBondPrice)(mktQuote[i]));
                else if (quoteType == "ZeroCouponBondPrice")
                    solver[i] = new ZeroCouponBondPriceSolver(trialQuote[i],
                                                          curveDate,
                                                          (ZeroCouponBondPrice)(mktQuote[i]));
                else if (quoteType == "ZeroCouponBondYield")
                    solver[i] = new ZeroCouponBondYieldSolver(trialQuote[i],
                                                          curveDate,
                                                          (ZeroCouponBondYield)(mktQuote[i]));
                else
                {
                    throw new Exception("Invalid quote type in bond curve bootstrap.");
                }
            }

            // Orders quotes by maturity
            Bootstrapper.OrderQuotes(out quoteDate, ref solver);

            // Set pillar structure
            for (int i = 0; i < nQuote; ++i)
            {
                // Must follow the ordering step, because the pillar indices each solver caches
                // refer to positions in the sorted quoteDate.
                solver[i].SetCurvePillars(quoteDate);
            }

            // Initialisation
            df = new double[nQuote];
            var dayCounter = new ModelDayCounter();
            for (int i = 0; i < nQuote; ++i)
            {
                // The starting guess is 1.0 at every pillar, which is a zero-rate curve.
                df[i] = 1.0;
            }

            // Newton-Raphson
            Bootstrapper.IterativeBootstrap(quoteDate,
                                            solver,
                                            curveDate,
                                            interpolationType,
                                            maxIter,
                                            accuracy,
                                            ref df,
                                            out iter);
        }
    }
}
