/*
 * Hybrid FX model with lognormal jumps and a piecewise-constant Black diffusion volatility,
 * calibrated against the domestic and foreign rate models. Set requires calibration and builds a
 * ParametricLVHWCalibration from the surface, the rate models and the three correlations.
 * CalibrateFX refits the jump surface only when the FX surface changed, and it replaces the
 * process and the implied diffusion grid at that point. It redoes the volatility bootstrap when
 * either the surface or the rate models changed.
 */
using System;
using TalriTia.Market;
using TalriTia.Processes;
using TalriTia.Maths.BrownianPaths;

namespace TalriTia.Valuation
{
    public class MertonHW : ParametricLVHWModel
    {
        private BlackFXCalibrationReport report;
        private ParametricLVHWCalibration calibrator;
        /// <summary>
        /// Kept between calls, so a rate-only change reuses the diffusion grid of the last surface
        /// refit; the first call therefore needs a surface refit.
        /// </summary>
        private double[] impliedT;
        private double[] impliedS;
        private double[] tGrid;
        private double[] sGrid;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            if (!CalibrateModel)
            {
                throw new Exception("Hybrid Merton model requires calibration");
            }
            calibrator = new ParametricLVHWCalibration(volSurface, domesticModel, foreignModel, this.DomForCorrelation, this.DomFXCorrelation, this.ForFXCorrelation, false);
        }

        private void SetModelVolatility()
        {
            BlackVolatility lv = new BlackVolatility();
            lv.SetParameters(tGrid, sGrid);
            modelVol = lv;
        }


        protected override void CalibrateFX(Date date, bool rateModelsChanged)
        {
            bool volModelChanged = rateModelsChanged;
            bool surfaceRecalibrated = SurfaceRecalibrated(date);
            bool needsNewCalibration = volModelChanged || surfaceRecalibrated;

            if (surfaceRecalibrated)
            {
                MertonSurface intermediateSurface = (MertonSurface)((FXSurface)volSurface).CalibrateZeroSurface("Merton++");
                double[] jumpParameters = intermediateSurface.JumpParameters();
                // A new process is built only here, so the process and its jumps change together
                // with the surface.
                process = new HybridLVSRProcess(DiscretizationScheme);
                process.SetJumps(new LogNormalJumpProcess(jumpParameters));
                intermediateSurface.ImpliedDiffusionGrid(out impliedT, out impliedS);
            }

            if (needsNewCalibration)
            {
                report = new BlackFXCalibrationReport();
                // The bootstrap takes the rate models into account through the calibrator and
                // writes a fresh report.
                BlackHW.InstantaneousVolatility3F(this.calibrator, report, impliedT, impliedS, out tGrid, out sGrid);
                SetModelVolatility();
                calibrationIdx++;
            }
        }
    }
}
