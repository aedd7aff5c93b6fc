/*
 * Bootstraps a curve against a discount curve and a reference curve, from cash, FRA, futures, swap
 * rate, tenor basis and swap rate spread quotes. Swap rate quotes are always solved in dual-curve
 * mode on the discount curve; basis and spread quotes use both curves. NeedsCalibration
 * recalibrates both input curves, and a change in the curve's own quotes or in either input
 * triggers a rebuild. Starting guesses for basis and spread quotes come from the reference curve's
 * zero rate, shifted by the quote.
 */
using TalriTia.ClosedForms;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using System;

namespace TalriTia.Market {
    public class TenorCurve : NumericalYieldCurve {
        private int lastIter;
        private YieldCurve discCurve, refCurve;
        private FuturesConvexity cvxModel;
        private int discCurveIdx, refCurveIdx;
        public string DiscCurveID { get; set; }
        public string RefCurveID { get; set; }
        public ConvexityModel ConvexityModel { get; set; }

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            discCurve = YieldCurveFactory.Get(DiscCurveID, db, unique);
            refCurve = YieldCurveFactory.Get(RefCurveID, db, unique);
            // Mean reversion and volatility are given in percent and divided by 100.
            cvxModel = FuturesConvexityFactory.Get(ConvexityModel.Type, ConvexityModel.MeanReversion / 100.0, ConvexityModel.Volatility / 100.0);
        }

        public override void ResetCalibration() {
            base.ResetCalibration();
            discCurveIdx = -1;
            refCurveIdx = -1;
        }

        public override void SetMarketData(Date date, DataBase db) {
            base.SetMarketData(date, db);
            discCurve.SetMarketData(date, db);
            refCurve.SetMarketData(date, db);
        }

        protected override bool NeedsCalibration(Date date) {
            bool recalibrate = base.NeedsCalibration(date);

            // Each input curve is calibrated and its index recorded before the results are
            // combined, so both stay current.
            discCurve.Calibrate(date);
            bool recalibrateDisc = discCurve.IsRecalibrated(discCurveIdx);
            discCurveIdx = discCurve.CalibrationIdx();

            refCurve.Calibrate(date);
            bool recalibrateRef = refCurve.IsRecalibrated(refCurveIdx);
            refCurveIdx = refCurve.CalibrationIdx();

            return recalibrate || recalibrateDisc || recalibrateRef;
        }

        public override void Calibrate(Date curveDate) {
            if (NeedsCalibration(curveDate)) {
                for (int i = 0; i < numberQuotes; i++) {
                    previousQuote[i] = quoteList[i].GetCurrentValue();
                }
                // Both input curves are passed as zero curves captured at this point.
                Bootstrap(quoteList, previousQuote, shift, curveDate, MaxIter, Accuracy, InterpolationType, cvxModel, firstIndexFixed, discCurve.ZeroCurve(), refCurve.ZeroCurve(), out pillarDates, out pillarDiscounts, out lastIter);
                zeroCurve = PillarZeroCurveFactory.Get(pillarDates, pillarDiscounts, curveDate, InterpolationType);
                calibrationIdx++;
            }
        }

        public void Bootstrap(InterestRateQuote[] mktQuote, double[] originalQuote, double[] shift, Date curveDate,
            int maxIter, double accuracy, string interpolationType, FuturesConvexity cvxModel, bool firstIndexFixed, PillarZeroCurve discCurve, PillarZeroCurve refCurve, out Date[] quoteDate, out double[] df, out int iter) {
            int nQuotes = mktQuote.Length;

            if (originalQuote.Length != nQuotes || shift.Length != nQuotes) {
                // Quotes, original values and shifts must line up one-to-one.
                throw new Exception("Invalid sizes in Tenor bootstrap");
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
                    // The dual flag is always true here, so swap rates always discount on
                    // discCurve.
                    s[i] = new LiborSwapRateSolver(quote[i], curveDate, (SwapRate)mktQuote[i], firstIndexFixed, true, discCurve);
                } else if (type == "TenorBasis") {
                    s[i] = new TenorBasisSolver(quote[i], curveDate, (TenorBasis)mktQuote[i], firstIndexFixed, discCurve, refCurve);
                } else if (type == "SwapRateSpread") {
                    s[i] = new SwapRateSpreadSolver(quote[i], curveDate, (SwapRateSpread)mktQuote[i], firstIndexFixed, discCurve, refCurve);
                }
                else {
                    throw new Exception("Invalid quote type in Tenor bootstrap.");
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
                string type = mktQuote[i].Type;
                // Outright rate quotes start from exp(−r·t) on the quoted rate.
                if (type == "CashRate" || type == "FRA" || type == "Futures" || type == "SwapRate") {
                    df[i] = Math.Exp(-quote[i] * dayCount.YearFraction(curveDate, quoteDate[i]));
                } else if (type == "TenorBasis") {
                    // The basis is added to the reference zero rate −ln P(t)/t when it sits on the
                    // reference leg, and subtracted otherwise. For P(2)=0.94 the rate is ≈
                    // 0.030938; adding 0.001 gives a guess of exp(−0.063875) ≈ 0.9381.
                    double t = dayCount.YearFraction(curveDate, quoteDate[i]);
                    double r = -Math.Log(((ZeroCurve)refCurve).P(t)) / t;
                    if (((TenorBasis)mktQuote[i]).BasisAddedToReferenceLeg()) {
                        r += quote[i];
                    }
                    else {
                        r -= quote[i];
                    }
                    df[i] = Math.Exp(-r * t);
                }
                else if (type == "SwapRateSpread") {
                    // For spreads, the quote is always added to the reference zero rate.
                    double t = dayCount.YearFraction(curveDate, quoteDate[i]);
                    double r = -Math.Log(((ZeroCurve)refCurve).P(t)) / t;
                    r += quote[i];
                    df[i] = Math.Exp(-r * t);
                }
            }
            // Refines df in place, starting from these guesses.
            Bootstrapper.IterativeBootstrap(quoteDate, s, curveDate, interpolationType, maxIter, accuracy, ref df, out iter);
        }
    }
}
