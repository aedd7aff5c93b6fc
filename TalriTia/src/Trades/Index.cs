/*
 * Forms the base for market indexes and tracks a calibration counter. Subclasses increment
 * calibrationIdx when their inputs change. Dependents cache the counter they last saw and call
 * IsRecalibrated to detect a change. Set resets the counter through the virtual ResetCalibration,
 * so subclass resets run too.
 */
using System;

namespace TalriTia.Trades
{
    public abstract class Index : ObjectType
    {
        /// <summary>
        /// -1 after a reset. Example: a dependent caches -1, the index recalibrates to 0, and
        /// IsRecalibrated(-1) returns true.
        /// </summary>
        protected int calibrationIdx;

        //   ========= ABSTRACT METHODS ======================
        public abstract double HistoricalValue(Date date, DataBase db);
        public abstract double Forward(Date fixing);
        public abstract void   SetMarketData(Date date, DataBase db);
        public abstract void   Calibrate(Date date);
        //   =================================================

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            ResetCalibration();
        }

        /// <summary>
        /// Indexes built on other calibrated objects override this; the base version throws.
        /// </summary>
        protected virtual bool NeedsCalibration(Date date)
        {
            throw new Exception("Dependent calibrations not implemented for index: " + ID);
        }

        public bool IsRecalibrated(int idx)
        {
            return idx != calibrationIdx;
        }

        public int CalibrationIdx()
        {
            return calibrationIdx;
        }

        public virtual void ResetCalibration()
        {
            calibrationIdx = -1;
        }
    }
}
