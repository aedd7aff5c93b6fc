/*
 * Projects a floating rate from a projection curve and reads past fixings from stored quotes. Set
 * resolves the cash-rate quote and the curve and takes the calendar and business-day convention
 * from the quote. Forward turns the curve's discount factors over the quote's accrual period into
 * a simple rate. The calibration counter moves only when the projection curve has recalibrated
 * since the last check.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Trades
{
    public class LiborIndex : Index
    {
        CashRate    spotLibor;
        YieldCurve  projCurve;
        Calendar    cdr;
        BusinessDayConvention     bsd;

        /// <summary>
        /// Last calibration counter seen from projCurve; reset to -1.
        /// </summary>
        int projIdx;

        public string QuoteID     { get; set; }
        public string ProjCurveID { get; set; }

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            spotLibor = (CashRate)QuoteFactory.Get(QuoteID, db, unique);
            projCurve = YieldCurveFactory.Get(ProjCurveID, db, unique);
            cdr = spotLibor.GetCalendar();
            bsd = spotLibor.BSD();
        }

        public override void ResetCalibration()
        {
            base.ResetCalibration();
            projIdx = -1;
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            projCurve.SetMarketData(date, db);
        }

        /// <summary>
        /// Calibrates the curve first, so the counter compared here is already current.
        /// </summary>
        protected override bool NeedsCalibration(Date date)
        {
            projCurve.Calibrate(date);
            bool changed = projCurve.IsRecalibrated(projIdx);
            projIdx = projCurve.CalibrationIdx();
            return changed;
        }

        public override void Calibrate(Date date)
        {
            if (NeedsCalibration(date))
                ++calibrationIdx;
        }

        public override double HistoricalValue(Date date, DataBase db)
        {
            // The stored quote is passed through QuoteConverter according to the quote's type.
            return QuoteConverter.Convert(spotLibor.Type, db.GetQuote(QuoteID, date), true);
        }

        public override double Forward(Date fixing)
        {
            // The accrual starts at the fixing date moved by the quote's effective shift and ends
            // one quote term after that start. Both dates are adjusted with the quote's calendar
            // and convention.
            Date start = cdr.Advance(fixing, spotLibor.EffShift(), bsd, false);
            Date end = cdr.Advance(start, spotLibor.Term, bsd, false);

            double deltaT = spotLibor.DayCount().YearFraction(start, end);
            // Example: P(start) 0.99, P(end) 0.985 and deltaT 0.25 give (1.005076 - 1) / 0.25 ≈
            // 0.0203.
            return (projCurve.P(start) / projCurve.P(end) - 1.0) / deltaT;
        }

        public YieldCurve ProjectionCurve()
        {
            return projCurve;
        }

        public CashRate Quote()
        {
            return spotLibor;
        }

    }
}
