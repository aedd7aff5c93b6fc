/*
 * Builds a piecewise-constant Black FX volatility, either from user pillars or, when calibrating,
 * from the market surface's expiries. Set reads the pillars. IMPLIED pillars are bootstrapped into
 * instantaneous vols through ParametricVolatilityFXCalibration.InstantaneousBlack, and
 * INSTANTANEOUS pillars are used as they stand. With calibration on, Calibrate runs the same
 * bootstrap on surface vols whenever recalibration is due. Every path ends in SetModelVolatility,
 * which wraps tGrid and sGrid into a BlackVolatility and stores it as modelVol.
 */
using System;
using System.Linq;

namespace TalriTia.Valuation
{
    public class BlackFX : ParametricVolatilityFXModel, ParametricBlackModel
    {
        /// <summary>
        /// Holds the fit of the latest bootstrap; it stays null for INSTANTANEOUS input, and then
        /// PublishCalibrationReport writes nothing.
        /// </summary>
        private BlackFXCalibrationReport report;
        private string pType;
        private double[] tGrid;
        private double[] sGrid;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            process = new TalriTia.Processes.LocalVolatilityProcess(DiscretizationScheme);
            // Upper-casing makes the match case-insensitive, so "implied" also selects the
            // bootstrap branch.
            pType = GivenParameterType.ToUpper();
            // When calibrating, the grids are left unset here and are first filled by Calibrate.
            if (!CalibrateModel)
            {
                if (pType == "IMPLIED")
                {
                    double[] impT = Parameters.Select(x => x.T).ToArray();
                    double[] impS = Parameters.Select(x => x.S).ToArray();
                    report = new BlackFXCalibrationReport();
                    ParametricVolatilityFXCalibration.InstantaneousBlack(impT, impS, out tGrid, out sGrid, report);
                }
                else if (pType == "INSTANTANEOUS")
                {
                    tGrid = Parameters.Select(x => x.T).ToArray();
                    sGrid = Parameters.Select(x => x.S).ToArray();
                }
                else
                {
                    throw new Exception("Invalid given parameter type");
                }
                SetModelVolatility();
            }
        }

        private void SetModelVolatility()
        {
            BlackVolatility lv = new BlackVolatility();
            lv.SetParameters(tGrid, sGrid);
            modelVol = lv;
        }

        public override void Calibrate(Date mktDate)
        {
            if (CalibrateModel && NeedsCalibration(mktDate))
            {
                // Each surface expiry becomes one implied pillar, which is then bootstrapped
                // exactly as IMPLIED user pillars are.
                ParametricVolatilityFXCalibration.ImpliedBlack(mktDate, volSurface, out double[] impT, out double[] impS);
                report = new BlackFXCalibrationReport();
                ParametricVolatilityFXCalibration.InstantaneousBlack(impT, impS, out tGrid, out sGrid, report);
                SetModelVolatility();
                calibrationIdx++;
            }
        }

        public override void PublishCalibrationReport(string xmlFile)
        {
            if (report != null)
            {
                XmlManager.Serialize(xmlFile, report);
            }
        }

        public BlackPillar[] Parameters { get; set; }
    }

    public class BlackPillar
    {
        public double T { get; set; }
        public double S { get; set; }
    }
}
