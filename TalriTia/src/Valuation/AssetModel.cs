/*
 * Adds an implied volatility surface to a Model. Set loads the surface by VolatilitySurfaceID only
 * when CalibrateModel is true, and SetMarketData forwards market data to it on the same condition.
 * NeedsCalibration then recalibrates the surface for a date and reports whether it changed.
 */
using TalriTia.Market;

namespace TalriTia.Valuation
{
    public abstract class AssetModel : Model
    {
        public string VolatilitySurfaceID { get; set; }
        private int volSurfaceIdx = -1;
        protected VolatilitySurface volSurface;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            if (CalibrateModel)
            {
                volSurface = (VolatilitySurface)ImpliedVolatilityFactory.Get(VolatilitySurfaceID, db, unique);
            }
        }

        public override void SetMarketData(Date d, DataBase db)
        {
            if (CalibrateModel)
            {
                volSurface.SetMarketData(d, db);
            }
        }

        protected override bool NeedsCalibration(Date date)
        {
            volSurface.Calibrate(date);
            // The stored index starts at -1 and is replaced after each check, so the result
            // reports a recalibration since the previous call only.
            bool recalibrated = volSurface.IsRecalibrated(volSurfaceIdx);
            volSurfaceIdx = volSurface.CalibrationIdx();
            return recalibrated;
        }
    }
}
