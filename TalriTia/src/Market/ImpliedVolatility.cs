/*
 * Abstract base for volatility objects that carries a calibration counter. The counter is -1 after
 * a reset, and Calibrate implementations increment it. Dependents store the value they last saw
 * and ask IsRecalibrated to detect a newer calibration.
 */
using System;

namespace TalriTia.Market
{
    public abstract class ImpliedVolatility : ObjectType
    {
        #region Interface
        public abstract void SetMarketData(Date date, DataBase db);
        public abstract void Calibrate(Date date);
        public abstract void SetOutputReport(bool output);
        #endregion

        #region Set

        public override void Set(DataBase db, bool unique)
        {            
            base.Set(db, unique);
            
            // Every Set starts from a reset counter.
            ResetCalibration();
        }
        #endregion

        #region Calibration-related

        /// <summary>
        /// Subclasses that track dependencies override this, and the base version throws.
        /// </summary>
        protected virtual bool NeedsCalibration(Date date)
        {
            throw new Exception("Dependent calibrations not implemented for volatility: " + ID);            
        }        

        public int CalibrationIdx()
        {
            return calibrationIdx;
        }

        public bool IsRecalibrated(int idx)
        {
            // Any difference counts as a change, including a counter that went back to -1 after a
            // reset.
            return idx != calibrationIdx;
        }

        public virtual void ResetCalibration()
        {
            calibrationIdx = -1;
        }
        #endregion

        public string ZeroSurfaceType { get; set; }

        #region Auxiliary Data
        protected int calibrationIdx;
        #endregion
    }
}
