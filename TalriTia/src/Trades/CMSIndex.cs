using System;
using TalriTia.Market.Quotes;
using TalriTia.Market;

namespace TalriTia.Trades
{
    /// <summary>
    /// Swap-rate index: forward swap rates and annuities come from the quote's scheduler, using
    /// separate discount and projection curves.
    /// </summary>
    public class CMSIndex : Index
    {
        #region Properties

        public string QuoteID { get; set; }
        public string DiscCurveID { get; set; }
        public string ProjCurveID { get; set; }

        #endregion

        #region Overridden Methods

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            cms = (SwapRate)QuoteFactory.Get(QuoteID, db, unique);

            discCurve = YieldCurveFactory.Get(DiscCurveID, db, unique);
            projCurve = YieldCurveFactory.Get(ProjCurveID, db, unique);
        }

        public override void ResetCalibration()
        {
            base.ResetCalibration();

            discCurveIdx = -1;
            projCurveIdx = -1;
        }

        /// <summary>
        /// Only the two curves receive market data here; the base implementation is not called.
        /// </summary>
        public override void SetMarketData(Date date, DataBase db)
        {
            discCurve.SetMarketData(date, db);
            projCurve.SetMarketData(date, db);
        }

        /// <summary>
        /// Note: This also flags the new calibration event for any exotic using calibration
        /// </summary>
        protected override bool NeedsCalibration(Date date)
        {
            // Both curves are calibrated on every call, even when the first has already changed,
            // so each stored index stays current. Short-circuiting would skip the projection
            // curve.
            discCurve.Calibrate(date);
            bool discCurveUpdated = discCurve.IsRecalibrated(discCurveIdx);
            discCurveIdx = discCurve.CalibrationIdx();

            projCurve.Calibrate(date);
            bool projCurveUpdated = projCurve.IsRecalibrated(projCurveIdx);
            projCurveIdx = projCurve.CalibrationIdx();

            return (discCurveUpdated || projCurveUpdated);
        }

        public override void Calibrate(Date date)
        {
            if (NeedsCalibration(date))
            {
                // calibrationIdx rises only when a curve was recalibrated since the last call.
                // Dependent trades compare this index to detect new curve data.
                calibrationIdx++;
            }
        }

        public override double HistoricalValue(Date date, DataBase db)
        {
            // Historical fixings come from the stored quote for this ID and date, converted
            // according to the quote type.
            return QuoteConverter.Convert(cms.Type, db.GetQuote(QuoteID, date), true);
        }

        /// <summary>
        /// Returns the forward swap rate for the given fixing date
        /// </summary>
        /// <param name="fixing">Fixing date</param>
        /// <returns>Forward swap rate</returns>
        public override double Forward(Date fixing)
        {
            // The forward is built from the two curves, not from the quoted rate.
            return cms.Scheduler().SwapRate(fixing, cms.Term, discCurve, projCurve);
        }

        #endregion

        #region Cms Interface

        /// <summary>
        /// Returns the reference swap quote
        /// </summary>
        public SwapRate SwapQuote()
        {
            return cms;
        }

        /// <summary>
        /// Returns the forward swap annuity for the given fixing date
        /// </summary>
        /// <param name="fixing">Fixing date</param>
        /// <returns>Forward swap annuity</returns>
        public double Annuity(Date fixing)
        {
            return cms.Scheduler().Annuity(fixing, cms.Term, discCurve);
        }

        /// <summary>
        /// Returns the maturity of the reference swap
        /// </summary>
        /// <param name="fixing">Fixing date</param>
        /// <returns>Maturity date</returns>
        public Date Maturity(Date fixing)
        {
            return cms.Scheduler().Maturity(fixing, cms.Term);
        }

        /// <summary>
        /// Returns the term of the reference swap
        /// </summary>
        public Period Term()
        {
            return cms.Term;
        }

        /// <summary>
        /// Returns the discounting curve
        /// </summary>
        public YieldCurve DiscountCurve()
        {
            return discCurve;
        }

        /// <summary>
        /// Returns the projection curve
        /// </summary>
        public YieldCurve ProjectionCurve()
        {
            return projCurve;
        }

        /// <summary>
        /// Returns the fixed leg scheduler
        /// </summary>
        public IRSScheduler Scheduler()
        {
            return cms.Scheduler();
        }

        #endregion

        #region Private data

        private SwapRate cms;
        private YieldCurve discCurve, projCurve;
        private int discCurveIdx, projCurveIdx;

        #endregion
    }
}
