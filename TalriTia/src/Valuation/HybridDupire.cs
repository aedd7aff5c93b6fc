/*
 * A hybrid FX model whose FX volatility always comes from a Dupire calibration and is rejected
 * when calibration is off. On each call, CalibrateFX builds a new HybridDupireCalibration from the
 * current surface and configuration and stores its result as modelVol. It keeps the calibrator so
 * that PublishCalibrationReport can write its report.
 */
using System;
using TalriTia.Market;
using TalriTia.Maths.Optimization;

namespace TalriTia.Valuation
{
    public class HybridDupire : HybridLVSRModel
    {
        private DupireFXCalibration calibrator;
        public DupireFXCalibrationConfiguration Calibration { get; set; }

        protected override void CalibrateFX(Date date)
        {
            if (CalibrateModel)
            {
                calibrator = new HybridDupireCalibration(this, volSurface, Calibration);
                modelVol = calibrator.Calibrate(date);
                calibrationIdx++;
            }
            else
                throw new Exception("Hybrid Dupire model cannot be used without calibration");
        }

        public override void PublishCalibrationReport(string xmlFile)
        {
            // Nothing is written before the first calibration.
            if (calibrator != null)
            {
                calibrator.PublishReport(xmlFile);
            }
        }
    }
}
