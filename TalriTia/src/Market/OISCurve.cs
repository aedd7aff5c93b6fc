/*
 * Bootstraps a curve from cash rate and swap rate quotes alone, with no other curve as input;
 * whether to rebuild is left to the base NeedsCalibration. On a change, Calibrate records the
 * current quote values, then Bootstrap adds the shifts, builds the solvers, orders them into
 * pillars and iterates from a flat-rate guess. Finally the zero curve is rebuilt and
 * calibrationIdx increases.
 */
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using System;

namespace TalriTia.Market {
    public class OISCurve : NumericalYieldCurve {
        private int lastIter;

        public override void Calibrate(Date curveDate) {
            if (NeedsCalibration(curveDate)) {
                for (int i = 0; i < numberQuotes; i++) {
                    previousQuote[i] = quoteList[i].GetCurrentValue();
                }
                Bootstrap(quoteList, previousQuote, shift, curveDate, MaxIter, Accuracy, InterpolationType, out pillarDates, out pillarDiscounts, out lastIter);
                zeroCurve = PillarZeroCurveFactory.Get(pillarDates, pillarDiscounts, curveDate, InterpolationType);
                calibrationIdx++;
            }
        }

        private void Bootstrap(InterestRateQuote[] mktQuote, double[] originalQuote, double[] shift, Date curveDate,
            int maxIter, double accuracy, string interpolationType, out Date[] quoteDate, out double[] df, out int iter) {
            int nQuotes = mktQuote.Length;

            // Quotes, original values and shifts must line up one-to-one.
            if (originalQuote.Length != nQuotes || shift.Length != nQuotes) {
                throw new Exception("Invalid sizes in OIS bootstrap");
            }

            double[] quote = new double[nQuotes];
            QuoteSolver[] s = new QuoteSolver[nQuotes];
            for (int i = 0; i < nQuotes; i++) {
                string type = mktQuote[i].Type;
                quote[i] = originalQuote[i] + shift[i];
                // Always false, so every OIS swap solver is built with this flag off.
                bool useEoniaSwap = false;
                if (type == "CashRate") {
                    s[i] = new CashRateSolver(quote[i], curveDate, (CashRate)mktQuote[i]);
                } else if (type == "SwapRate") {
                    s[i] = new OISRateSolver(quote[i], curveDate, (SwapRate)mktQuote[i], useEoniaSwap);
                } else {
                    throw new Exception("Invalid quote type in OIS bootstrap.");
                }
            }

            // Orders the solvers and yields the pillar dates; each solver then receives the full
            // pillar set.
            Bootstrapper.OrderQuotes(out quoteDate, ref s);

            for (int i = 0; i < nQuotes; i++) {
                s[i].SetCurvePillars(quoteDate);
            }

            df = new double[nQuotes];
            DayCounter dayCount = new ModelDayCounter();
            for (int i = 0; i < nQuotes; i++) {
                // Starting guess exp(−r·t): 0.01 over 5 years gives exp(−0.05) ≈ 0.9512.
                df[i] = Math.Exp(-quote[i] * dayCount.YearFraction(curveDate, quoteDate[i]));
            }
            // Refines df in place, starting from these guesses.
            Bootstrapper.IterativeBootstrap(quoteDate, s, curveDate, interpolationType, maxIter, accuracy, ref df, out iter);
        }
    }
}
