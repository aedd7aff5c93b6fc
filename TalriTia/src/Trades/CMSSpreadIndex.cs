/*
 * Models an index equal to a weighted sum of two CMS indexes, Coeff1 times the first plus Coeff2
 * times the second. Set resolves both components through IndexFactory, and market data, historical
 * values and forwards are delegated to them. The spread keeps its own calibration counter and
 * increments it only when either component's counter has moved since the last check, so code that
 * depends on the spread sees a change whenever either leg of it recalibrates.
 */
namespace TalriTia.Trades
{
    public class CMSSpreadIndex : Index
    {
        CMSIndex   cms1;
        CMSIndex   cms2;
        /// <summary>
        /// Last calibration counters read from cms1 and cms2, reset to -1 by ResetCalibration and
        /// compared through IsRecalibrated.
        /// </summary>
        int        cms1Idx;
        int        cms2Idx;
 
        public string CMS1ID        { get; set; }
        public string CMS2ID        { get; set; }
        public double Coeff1        { get; set; }
        public double Coeff2        { get; set; }
        public double Correlation   { get; set; }

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // The casts throw InvalidCastException if either ID resolves to an index that is not a
            // CMSIndex.
            cms1  = (CMSIndex)IndexFactory.Get(CMS1ID, db, unique);
            cms2  = (CMSIndex)IndexFactory.Get(CMS2ID, db, unique);
        }

        public override void ResetCalibration()
        {
            base.ResetCalibration();
            cms1Idx = -1;
            cms2Idx = -1;
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            cms1.SetMarketData(date, db);
            cms2.SetMarketData(date, db);
        }

        /// <summary>
        /// Both components are calibrated and their cached counters refreshed before the results
        /// are combined, so the second is still updated when the first has already changed.
        /// </summary>
        protected override bool NeedsCalibration(Date date)
        {
            cms1.Calibrate(date);
            bool changed1 = cms1.IsRecalibrated(cms1Idx);
            cms1Idx = cms1.CalibrationIdx();
            cms2.Calibrate(date);
            bool changed2 = cms2.IsRecalibrated(cms2Idx);
            cms2Idx = cms2.CalibrationIdx();
            return changed1 || changed2;
        }

        public override void Calibrate(Date date)
        {
            if (NeedsCalibration(date))
                ++calibrationIdx;
        }

        public override double HistoricalValue(Date date, DataBase db)
        {
            double value1 = cms1.HistoricalValue(date, db);
            double value2 = cms2.HistoricalValue(date, db);
            return Coeff1 * value1 + Coeff2 * value2;
        }

        /// <summary>
        /// Example: Coeff1 1, Coeff2 -1 and component forwards 0.030 and 0.025 give 0.005.
        /// </summary>
        public override double Forward(Date fixing)
        {
            return Coeff1 * cms1.Forward(fixing) + Coeff2 * cms2.Forward(fixing);
        }

        public CMSIndex CMS1()
        {
            return cms1;
        }
        public CMSIndex CMS2()
        {
            return cms2;
        }
        /// <summary>
        /// A stored Correlation of 85 returns 0.85.
        /// </summary>
        public double NumericalCorrelation()
        {
            // convert percentage to decimal
            return Correlation / 100;
        }
    }
}
