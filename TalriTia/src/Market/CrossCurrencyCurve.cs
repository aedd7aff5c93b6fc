/*
 * Bootstraps a curve from cross-currency basis, cross-currency swap rate, forward FX and cash rate
 * quotes. It takes a domestic discount curve, a domestic projection curve and a foreign projection
 * curve as fixed inputs, plus an FX spot quote. Set resolves the three curves and picks the spot:
 * from the forward FX quotes when there are any, otherwise by lookup for BaseCurrency against
 * Currency. Calibrate checks the curve's own quotes, the three curves and, when the spot comes
 * from forward FX quotes, the spot itself. On any change it records the quote values and the spot,
 * bootstraps, rebuilds the zero curve and increases calibrationIdx.
 */
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using System;

namespace TalriTia.Market {
    public class CrossCurrencyCurve : NumericalYieldCurve {
        private int lastIter;
        private YieldCurve domDiscCurve, domProjCurve, forProjCurve;
        private int domDiscIdx, domProjIdx, forProjIdx;
        private SpotFX fxQuote;
        private bool useSpot = false;
        /// <summary>
        /// Spot value captured at the last calibration; it is compared through HasChanged and
        /// passed to forward FX solvers.
        /// </summary>
        private double spotFX = -3.1415926535;

        public string BaseCurrency { get; set; }
        public string DomDiscCurveID { get; set; }
        public string DomProjCurveID { get; set; }
        public string ForProjCurveID { get; set; }

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            domDiscCurve = YieldCurveFactory.Get(DomDiscCurveID, db, unique);
            domProjCurve = YieldCurveFactory.Get(DomProjCurveID, db, unique);
            forProjCurve = YieldCurveFactory.Get(ForProjCurveID, db, unique);
            SetSpotFX(db, unique);
        }

        public override void ResetCalibration() {
            base.ResetCalibration();
            domDiscIdx = -1;
            domProjIdx = -1;
            forProjIdx = -1;
        }

        private void SetSpotFX(DataBase db, bool unique) {
            useSpot = false;
            // Every ForwardFX quote must share one spot quote ID. The first one found sets the ID
            // and any later mismatch throws; other quote types are skipped.
            int nQuotes = quoteList.Length;
            int count = 0;
            string id = "";
            for (int i = 0; i < nQuotes; i++) {
                if (quoteList[i] is ForwardFX) {
                    if (count == 0) {
                        useSpot = true;
                        fxQuote = (quoteList[i] as ForwardFX).SpotQuote();
                        id = fxQuote.ID;
                    } else if ((quoteList[i] as ForwardFX).SpotQuote().ID != id) {
                        throw new Exception("Inconsistent forward FX quote");
                    }
                    count++;
                }
            }
            // With a looked-up spot, useSpot stays false, so SetMarketData does not refresh this
            // quote and changes to it do not trigger recalibration.
            if (!useSpot) {
                fxQuote = QuoteFactory.GetFXQuote(BaseCurrency, Currency, db, unique);
            }
        }

        public override void SetMarketData(Date date, DataBase db) {
            base.SetMarketData(date, db);
            domDiscCurve.SetMarketData(date, db);
            domProjCurve.SetMarketData(date, db);
            forProjCurve.SetMarketData(date, db);
            if (useSpot) {
                fxQuote.SetMarketData(date, db);
            }
        }

        protected override bool NeedsCalibration(Date date) {
            // Each curve is calibrated and its index recorded before the results are combined, so
            // none is skipped when an earlier one already reports a change.
            bool recalibrate = base.NeedsCalibration(date);

            domDiscCurve.Calibrate(date);
            bool recalDomDisc = domDiscCurve.IsRecalibrated(domDiscIdx);
            domDiscIdx = domDiscCurve.CalibrationIdx();

            domProjCurve.Calibrate(date);
            bool recalDomProj = domProjCurve.IsRecalibrated(domProjIdx);
            domProjIdx = domProjCurve.CalibrationIdx();

            forProjCurve.Calibrate(date);
            bool recalProjDom = forProjCurve.IsRecalibrated(forProjIdx);
            forProjIdx = forProjCurve.CalibrationIdx();

            bool recalSpotFX = false;

            if (useSpot) {
                recalSpotFX = fxQuote.HasChanged(spotFX);
            }

            return recalibrate || recalDomDisc || recalDomProj || recalProjDom || recalSpotFX;
        }

        public override void Calibrate(Date curveDate) {
            if (NeedsCalibration(curveDate)) {
                for (int i = 0; i < numberQuotes; i++) {
                    // Records the current quote values; Bootstrap adds shift to them.
                    previousQuote[i] = quoteList[i].GetCurrentValue();
                }

                if (useSpot) {
                    // Called from Calibrate, forward FX solvers exist only when useSpot is true,
                    // so they receive this captured spot.
                    spotFX = fxQuote.GetCurrentValue();
                }

                Bootstrap(quoteList, previousQuote, shift, curveDate, MaxIter, Accuracy, InterpolationType, firstIndexFixed,
                    domDiscCurve.ZeroCurve(), domProjCurve.ZeroCurve(), forProjCurve.ZeroCurve(), out pillarDates, out pillarDiscounts, out lastIter);
                zeroCurve = PillarZeroCurveFactory.Get(pillarDates, pillarDiscounts, curveDate, InterpolationType);
                calibrationIdx++;               
            }
        }

        public void Bootstrap(InterestRateQuote[] mktQuote, double[] originalQuote, double[] shift, Date curveDate,
            int maxIter, double accuracy, string interpolationType, bool firstIndexFixed,
            PillarZeroCurve domDiscCurve, PillarZeroCurve domProjCurve, PillarZeroCurve forProjCurve, out Date[] quoteDate, out double[] df, out int iter) {
            int nQuotes = mktQuote.Length;

            if (originalQuote.Length != nQuotes || shift.Length != nQuotes) {
                throw new Exception("Invalid sizes in Cross-Currency bootstrap");
            }

            double[] quote = new double[nQuotes];
            QuoteSolver[] s = new QuoteSolver[nQuotes];

            // One settlement date from the FX quote is shared by both cross-currency solvers.
            Date settlDate = fxQuote.SettlementDate(curveDate);
            for (int i = 0; i < nQuotes; i++) {
                string type = mktQuote[i].Type;
                quote[i] = originalQuote[i] + shift[i];
                
                if (type == "CrossCurrencyBasis") {
                    s[i] = new CrossCurrencyBasisSolver(quote[i], curveDate, (CrossCurrencyBasis)mktQuote[i],
                        firstIndexFixed, domDiscCurve, domProjCurve, forProjCurve, settlDate, fxQuote );
                } else if (type == "CrossCurrencySwapRate") {
                    s[i] = new CrossCurrencySwapRateSolver(quote[i], curveDate, (CrossCurrencySwapRate)mktQuote[i],
                        firstIndexFixed, domDiscCurve, domProjCurve, forProjCurve, settlDate);
                } else if (type == "ForwardFX") {
                    s[i] = new ForwardFXSolver(quote[i], curveDate, (ForwardFX)mktQuote[i], spotFX, Currency, BaseCurrency, domDiscCurve);
                } else if (type == "CashRate") {
                    s[i] = new CashRateSolver(quote[i], curveDate, (CashRate)mktQuote[i]);
                } else {
                    throw new Exception("Invalid quote type in Cross-Currency bootstrap.");
                }
            }

            // OrderQuotes reorders the solvers and produces the pillar dates; only after that does
            // each solver receive the full set of pillars.
            Bootstrapper.OrderQuotes(out quoteDate, ref s);

            for (int i = 0; i < nQuotes; i++) {
                s[i].SetCurvePillars(quoteDate);
            }

            df = new double[nQuotes];
            DayCounter dayCount = new ModelDayCounter();
            // The starting guess for entry i depends on the type of mktQuote[i]. Cross-currency
            // quotes read the domestic discount curve at the pillar time, cash uses exp(−r·t)
            // (0.02 over 0.5 years gives ≈ 0.99005), and forward FX uses 1.
            for (int i = 0; i < nQuotes; i++) {
                string type = mktQuote[i].Type;
                if (type == "CrossCurrencyBasis" || type == "CrossCurrencySwapRate") {
                    df[i] = ((ZeroCurve)domDiscCurve).P(dayCount.YearFraction(curveDate, quoteDate[i]));
                } else if (type == "CashRate") {
                    df[i] = Math.Exp(-quote[i] * dayCount.YearFraction(curveDate, quoteDate[i]));
                } else if (type == "ForwardFX") {
                    df[i] = 1.0;
                } else {
                    throw new Exception("Invalid quote type in Cross Currency bootstrap.");
                }
            }
            // Refines df in place, starting from these guesses.
            Bootstrapper.IterativeBootstrap(quoteDate, s, curveDate, interpolationType, maxIter, accuracy, ref df, out iter);
        }
    }
}
