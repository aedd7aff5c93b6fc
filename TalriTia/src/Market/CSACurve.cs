/*
 * Builds a discount curve with no quotes of its own by combining three other curves: P(d) is the
 * quoted CSA curve times the collateral curve, divided by the currency CSA curve. The first and
 * last of these come from an FX converter set from Currency to TargetCurrency. Set must run first,
 * because it resolves all three curves. Calibrate recalibrates each source and increases
 * calibrationIdx when any of them reports a change since the index recorded at the previous check.
 */
using TalriTia.Market.Quotes;
using TalriTia.Trades;

namespace TalriTia.Market {
    public class CSACurve : YieldCurve {
        private YieldCurve quotedCSACurve, collateralCurve, currencyCSACurve;
        /// <summary>
        /// Calibration index of each source as recorded at the previous check; ResetCalibration
        /// sets each of them to -1.
        /// </summary>
        private int quotedIdx, ccyIdx, ccyCSAIdx;
        public string CollateralCurveID { get; set; }
        public string TargetCurrency { get; set; }

        public override void Set(DataBase db, bool unique) {
            collateralCurve = YieldCurveFactory.Get(CollateralCurveID, db, unique);
            FXConverter fxc = IndexFactory.GetFXConverter(Currency, TargetCurrency, db, unique);
            fxc.SetConversionDirection(Currency, TargetCurrency);
            quotedCSACurve = fxc.BaseCurve();
            currencyCSACurve = fxc.CurrencyCurve();
            ResetCalibration();
        }

        public override void ResetCalibration() {
            base.ResetCalibration();
            quotedIdx = -1;
            ccyIdx = -1;
            ccyCSAIdx = -1;
        }

        public override void SetMarketData(Date date, DataBase db) {
            quotedCSACurve.SetMarketData(date, db);
            collateralCurve.SetMarketData(date, db);
            currencyCSACurve.SetMarketData(date, db);
        }

        /// <summary>
        /// Each source is calibrated and its index recorded before the three results are combined,
        /// so all three stay current even when the first one already reports a change.
        /// </summary>
        protected override bool NeedsCalibration(Date date) {
            quotedCSACurve.Calibrate(date);
            bool recalOriginal = quotedCSACurve.IsRecalibrated(quotedIdx);
            quotedIdx = quotedCSACurve.CalibrationIdx();

            collateralCurve.Calibrate(date);
            bool recalCollateral = collateralCurve.IsRecalibrated(ccyIdx);
            ccyIdx = collateralCurve.CalibrationIdx();

            currencyCSACurve.Calibrate(date);
            bool recalCurrency = currencyCSACurve.IsRecalibrated(ccyCSAIdx);
            ccyCSAIdx = currencyCSACurve.CalibrationIdx();

            return recalOriginal || recalCollateral || recalCurrency;
        }

        public override void Calibrate(Date curveDate) {
            if (NeedsCalibration(curveDate)) {
                calibrationIdx++;
            }
        }

        public override double P(Date d) {
            // For example, 0.98 × 0.99 / 0.97 ≈ 1.0002.
            return quotedCSACurve.P(d) * collateralCurve.P(d) / currencyCSACurve.P(d);
        }
    }
}
