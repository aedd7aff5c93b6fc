/*
 * Sets up a displaced-diffusion FX local-vol model whose volatility and skew are piecewise
 * constant in time. Set takes user SBPillar triples either as IMPLIED averages, which
 * InstantaneousDD1F bootstraps, or as INSTANTANEOUS values used directly. With calibration on,
 * Calibrate instead refits the FX surface to a DD surface, reads its parameters and bootstraps
 * them. Every path fills tGrid, sGrid and bGrid before calling the virtual SetModelVolatility,
 * which CEVFX overrides to wrap the same grids in a different volatility object.
 */
using System;
using System.Linq;
using TalriTia.Market;

namespace TalriTia.Valuation
{
    public class DDFX : ParametricVolatilityFXModel, ParametricSkewModel
    {
        private DDFXCalibrationReport report;
        private string pType;
        /// <summary>
        /// Protected so that subclasses overriding SetModelVolatility can read the grids; on every
        /// path all three get one entry per time point.
        /// </summary>
        protected double[] tGrid;
        protected double[] sGrid;
        protected double[] bGrid;
        /// <summary>
        /// Passed to the volatility object's constructor on each rebuild.
        /// </summary>
        public double Threshold { get; set; }
        public SBPillar[] Parameters { get; set; }

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            process = new TalriTia.Processes.LocalVolatilityProcess(DiscretizationScheme);
            pType = GivenParameterType.ToUpper();

            if (!CalibrateModel)
            {
                if (pType == "IMPLIED")
                {
                    double[] tPar = Parameters.Select(x => x.T).ToArray();
                    double[] sPar = Parameters.Select(x => x.S).ToArray();
                    double[] bPar = Parameters.Select(x => x.B).ToArray();
                    report = new DDFXCalibrationReport();
                    ParametricVolatilityFXCalibration.InstantaneousDD1F(tPar, sPar, bPar, out tGrid, out sGrid, out bGrid, report);
                }
                else if (pType == "INSTANTANEOUS")
                {
                    tGrid = Parameters.Select(x => x.T).ToArray();
                    sGrid = Parameters.Select(x => x.S).ToArray();
                    bGrid = Parameters.Select(x => x.B).ToArray();
                    // Without a bootstrap there is no fit to publish, so the report is cleared.
                    report = null;
                }
                else
                {
                    throw new Exception("Invalid given parameter type");
                }
                SetModelVolatility();
            }
        }

        protected virtual void SetModelVolatility()
        {
            DDVolatility lv = new DDVolatility(Threshold);
            lv.SetParameters(tGrid, sGrid, bGrid);
            modelVol = lv;
        }
        
        public override void Calibrate(Date mktDate)
        {
            if (CalibrateModel && NeedsCalibration(mktDate))
            {
                // The out arguments write straight into the fields, so the grids are replaced
                // before SetModelVolatility reads them.
                ModelParameters(out tGrid, out sGrid, out bGrid);
                SetModelVolatility();
                calibrationIdx++;
            }
        }

        private void ModelParameters(out double[] tGrid, out double[] sGrid, out double[] bGrid)
        {
            report = new DDFXCalibrationReport();
            // The casts require volSurface to be an FXSurface whose DD zero-surface calibration
            // returns a DDSurface; otherwise an InvalidCastException is thrown.
            FXSurface fixedSurface = (FXSurface)volSurface;
            DDSurface ddSurface = (DDSurface)fixedSurface.CalibrateZeroSurface("DD");
            
            ParametricVolatilityFXCalibration.ImpliedDD(ddSurface, out double[] impT, out double[] impS, out double[] impB);
            ParametricVolatilityFXCalibration.InstantaneousDD1F(impT, impS, impB, out tGrid, out sGrid, out bGrid, report);
        }

        public override void PublishCalibrationReport(string xmlFile)
        {
            if (report != null)
            {
                XmlManager.Serialize(xmlFile, report);
            }
        }
    }

    public class SBPillar
    {
        public double T { get; set; }
        public double S { get; set; }
        public double B { get; set; }
    }
}
