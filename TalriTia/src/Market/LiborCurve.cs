/*
 * Bootstraps a curve from cash rate, FRA, futures and swap rate quotes. It runs in single-curve
 * mode, or in dual-curve mode when UseDiscCurve is set, where swap solvers discount on a separate
 * curve. Set resolves that discount curve and builds the futures convexity model. SetMarketData
 * and NeedsCalibration touch the discount curve only in dual mode. Calibrate records the quote
 * values, bootstraps, rebuilds the zero curve and increases calibrationIdx when the curve's own
 * quotes or the discount curve have changed.
 */
using TalriTia.ClosedForms;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using System;

namespace TalriTia.Market {
    public class LiborCurve : NumericalYieldCurve {
        private int lastIter;
        public bool UseDiscCurve { get;  set;}
        public string DiscCurveID { get;  set;}
        public ConvexityModel ConvexityModel { get;  set;}
        private YieldCurve discCurve;
        private FuturesConvexity cvxModel;
        private bool isDual;
        private int discCurveIdx;

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            // Null when UseDiscCurve is false; every later use is guarded by isDual.
            discCurve = (UseDiscCurve) ? YieldCurveFactory.Get(DiscCurveID, db, unique) : null;
            // Mean reversion and volatility are given in percent and divided by 100, so 1.5
            // becomes 0.015.
            cvxModel = FuturesConvexityFactory.Get(ConvexityModel.Type, ConvexityModel.MeanReversion / 100.0, ConvexityModel.Volatility / 100.0);
            isDual = UseDiscCurve;
        }

        public override void ResetCalibration() {
            base.ResetCalibration();
            discCurveIdx = -1;
        }

        public override void SetMarketData(Date date, DataBase db) {
            base.SetMarketData(date, db);
            if (isDual) {
                discCurve.SetMarketData(date, db);
            }
        }

        protected override bool NeedsCalibration(Date date) {
            bool recalibrate = base.NeedsCalibration(date);

            bool recalibrateDisc = false;
            if (isDual) {
                // The discount curve is calibrated before its index is checked and recorded, so
                // the comparison reflects its current state.
                discCurve.Calibrate(date);
                recalibrateDisc = discCurve.IsRecalibrated(discCurveIdx);
                discCurveIdx = discCurve.CalibrationIdx();
            }

            return recalibrate || recalibrateDisc;
        }

        public override void Calibrate(Date curveDate) {
            if (NeedsCalibration(curveDate)) {
                for (int i = 0; i < numberQuotes; i++) {
                    previousQuote[i] = quoteList[i].GetCurrentValue();
                }
                // In single-curve mode, null is passed in place of a discount zero curve.
                Bootstrap(quoteList, previousQuote, shift, curveDate, MaxIter, Accuracy, InterpolationType, cvxModel, firstIndexFixed, isDual, (isDual) ? discCurve.ZeroCurve() : null, out pillarDates, out pillarDiscounts, out lastIter);
                zeroCurve = PillarZeroCurveFactory.Get(pillarDates, pillarDiscounts, curveDate, InterpolationType);
                calibrationIdx++;
            }
        }

        public void Bootstrap(InterestRateQuote[] mktQuote, double[] originalQuote, double[] shift, Date curveDate,
            int maxIter, double accuracy, string interpolationType, FuturesConvexity cvxModel, bool firstIndexFixed, bool isDual, PillarZeroCurve dualCurve, out Date[] quoteDate, out double[] df, out int iter) {
            // Stays null unless isDual, even when dualCurve is not null.
            PillarZeroCurve discCurve = null;
            if (isDual) {
                discCurve = dualCurve;
            }
            
            int nQuotes = mktQuote.Length;

            // Quotes, original values and shifts must line up one-to-one.
            if (originalQuote.Length != nQuotes || shift.Length != nQuotes) {
                throw new Exception("Invalid sizes in Libor bootstrap");
            }

            double[] quote = new double[nQuotes];
            QuoteSolver[] s = new QuoteSolver[nQuotes];
            for (int i = 0; i < nQuotes; i++) {
                string type = mktQuote[i].Type;
                quote[i] = originalQuote[i] + shift[i];
                if (type == "CashRate") {
                    s[i] = new CashRateSolver(quote[i], curveDate, (CashRate)mktQuote[i]);
                } else if (type == "FRA") {
                    s[i] = new FRASolver(quote[i], curveDate, (FRA)mktQuote[i]);
                } else if (type == "Futures") {
                    s[i] = new FuturesSolver(quote[i], curveDate, (Futures)mktQuote[i], cvxModel);
                } else if (type == "SwapRate") {
                    // Only swap solvers receive the dual flag and the discount curve; the other
                    // solvers are built from the quote alone.
                    s[i] = new LiborSwapRateSolver(quote[i], curveDate, (SwapRate)mktQuote[i], firstIndexFixed, isDual, discCurve);
                } else {
                    throw new Exception("Invalid quote type in Libor bootstrap.");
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
                // Starting guess from a flat continuous rate: 0.03 over 2 years gives exp(−0.06) ≈
                // 0.9418.
                df[i] = Math.Exp(-quote[i] * dayCount.YearFraction(curveDate, quoteDate[i]));
            }
            // Refines df in place, starting from these guesses.
            Bootstrapper.IterativeBootstrap(quoteDate, s, curveDate, interpolationType, maxIter, accuracy, ref df, out iter);
        }
    }
}
