/*
 * Projects an FX rate from a spot quote and two yield curves, and reads historical spots straight
 * from the database. Calibrate stores the spot and recomputes fx0 only when the spot quote has
 * changed or either curve has recalibrated. Forward scales fx0 by the ratio of the base curve's
 * discount factor to the currency curve's discount factor. Set must run before SetMarketData, and
 * Calibrate must run before Forward.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Trades
{
    public class SpotFXIndex : Index
    {
        public string QuoteID { get; set; }
        public string CurrencyCurveID { get; set; }
        public string BaseCurrencyCurveID { get; set; }

        SpotFX spotQuote;
        YieldCurve ccyCurve;
        YieldCurve baseCcyCurve;
        /// <summary>
        /// Computed only in Calibrate, so Forward depends on a prior calibration.
        /// </summary>
        double fx0;

        int baseIdx;
        int ccyIdx;
        /// <summary>
        /// Spot value stored at the last calibration that did work; HasChanged compares the current
        /// quote against it.
        /// </summary>
        double previousSpot;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            spotQuote = (SpotFX)QuoteFactory.Get(QuoteID, db, unique);
            ccyCurve = YieldCurveFactory.Get(CurrencyCurveID, db, unique);
            baseCcyCurve = YieldCurveFactory.Get(BaseCurrencyCurveID, db, unique);
        }

        public override void ResetCalibration()
        {
            base.ResetCalibration();
            previousSpot = -3.1415926535;
            baseIdx = -1;
            ccyIdx = -1;
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            spotQuote.SetMarketData(date, db);
            ccyCurve.SetMarketData(date, db);
            baseCcyCurve.SetMarketData(date, db);
        }

        /// <summary>
        /// All three checks run before they are combined, so both curves are calibrated and their
        /// cached counters updated even when the spot has already changed.
        /// </summary>
        protected override bool NeedsCalibration(Date date)
        {
            bool spotChanged = spotQuote.HasChanged(previousSpot);

            baseCcyCurve.Calibrate(date);
            bool baseChanged = baseCcyCurve.IsRecalibrated(baseIdx);
            baseIdx = baseCcyCurve.CalibrationIdx();

            ccyCurve.Calibrate(date);
            bool ccyChanged = ccyCurve.IsRecalibrated(ccyIdx);
            ccyIdx = ccyCurve.CalibrationIdx();

            return spotChanged || baseChanged || ccyChanged;
        }

        public override void Calibrate(Date date)
        {
            if (NeedsCalibration(date))
            {
                ++calibrationIdx;
                // Stored only when calibration happens, so the next check compares against the
                // spot actually used for fx0.
                previousSpot = spotQuote.GetCurrentValue();
                fx0 = spotQuote.FXZero(date, baseCcyCurve, ccyCurve);
            }
        }

        public override double HistoricalValue(Date date, DataBase db)
        {
            return db.GetQuote(QuoteID, date);
        }

        public override double Forward(Date fixing)
        {
            return Forward(fixing, true);
        }
        /// <summary>
        /// With settlShift true, the fixing date is first moved to the quote's settlement date; the
        /// overload taking one argument always shifts.
        /// </summary>
        public double Forward(Date fixing, bool settlShift)
        {
            Date fixingShifted = settlShift ? spotQuote.SettlementDate(fixing) : fixing;
            return ForwardWithNoShift(fixingShifted);
        }

        double ForwardWithNoShift(Date fixing)
        {
            double df = ccyCurve.P(fixing);
            double baseDf = baseCcyCurve.P(fixing);
            // Example: fx0 1.10, baseDf 0.98 and df 0.99 give 1.10 × 0.98 / 0.99 ≈ 1.0889.
            return fx0 * baseDf / df;
        }

        public YieldCurve CurrencyCurve()
        {
            return ccyCurve;
        }

        public YieldCurve BaseCurrencyCurve()
        {
            return baseCcyCurve;
        }

        public SpotFX Quote()
        {
            return spotQuote;
        }
    }
}
