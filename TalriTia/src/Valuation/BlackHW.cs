using System;
using System.Linq;
using TalriTia.Maths;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Optimization;
using TalriTia.Maths.RandomSequences;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    // BlackHW
    /// <summary>
    /// Calibration of Hybrid model with parametric Black vol and short rate Hull-White models 
    /// </summary>
    public class BlackHW : ParametricLVHWModel, ParametricBlackModel
    {
        #region Properties visible from XML file

        /// <summary>
        /// Specifies whether the given parameters are instantaneous or implied
        /// </summary>
        public string GivenParameterType { get; set; } // "Instantaneous", "Implied"

        /// <summary>
        /// Available parameters for the given type
        /// </summary>
        public BlackPillar[] Parameters { get; set; }

        #endregion

        private BlackFXCalibrationReport report;
        private ParametricLVHWCalibration calibrator;
        private string pType;
        private double[] tGrid, sGrid; 
        private double[] impliedT, impliedS; // in case that the term structure is "given"

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            // Upper-casing makes the type case-insensitive; a null GivenParameterType throws
            // NullReferenceException here.
            pType = GivenParameterType.ToUpper();

            // Built even when parameters are given, because the "IMPLIED" path still solves
            // instantaneous vols in CalibrateFX. The constructor throws unless both rate models
            // are HullWhite.
            calibrator = new ParametricLVHWCalibration(volSurface,domesticModel, foreignModel, DomForCorrelation, DomFXCorrelation, ForFXCorrelation);

            if ( ! CalibrateModel )
            {
                // Implied times must exceed 1e-8 because the calibrator prepends t = 0.
                // Instantaneous grids must themselves start at 0 within 1e-8.
                const double dtThreshold = 1.0e-08;

                // calibrate vol
                if ( pType == "IMPLIED" )
                {
                    // An empty Parameters array fails at impliedT[0].
                    impliedT = Parameters.Select(x => x.T).ToArray();
                    if (impliedT[0] < dtThreshold)
                        throw new Exception("Implied time grid cannot start at or below 0");

                    impliedS = Parameters.Select(x => x.S).ToArray();
                }
                else if (pType == "INSTANTANEOUS")
                {
                    // only one parameter (with a typical structure)
                    tGrid = Parameters.Select(x => x.T).ToArray();
                    if (!tGrid[0].EqualTo(0.0, dtThreshold))
                        throw new Exception("Instantaneous time grid must start at 0");

                    sGrid = Parameters.Select(x => x.S).ToArray();
                    // With no report, PublishCalibrationReport writes nothing for given
                    // instantaneous vols.
                    report = null;
                    SetModelVolatility();
                }
                else
                {
                    throw new Exception("Invalid given parameter type for BlackHW model");
                }
            }
        }

        private void SetModelVolatility()
        {
            // set volatility
            BlackVolatility localVolatility = new BlackVolatility();
            localVolatility.SetParameters(tGrid, sGrid);
            modelVol = localVolatility;
        }

        /// <summary>
        /// Calibrates the FX distribution
        /// </summary>
        protected override void CalibrateFX(Date date,bool rateModelsChanged)
        {
            // && binds tighter than ||: this runs when calibrating, or when implied parameters are
            // given. Given instantaneous vols are never re-solved.
            if ( CalibrateModel || ! CalibrateModel && pType == "IMPLIED" )
            {
                // Without model calibration, only a change in the rate models triggers a re-solve.
                bool needsRecalibration = rateModelsChanged;
                if ( CalibrateModel )
                {
                    // rates calibrated or surface calibrated
                    bool surfaceRecalibrated = SurfaceRecalibrated(date);
                    needsRecalibration |= surfaceRecalibrated;

                    // extract the implied term structure from the recalibrated surface
                    if (surfaceRecalibrated)
                        ParametricVolatilityFXCalibration.ImpliedBlack(date, volSurface, out impliedT, out impliedS);
                }
            
                if ( needsRecalibration )
                {
                    report = new BlackFXCalibrationReport();
                    InstantaneousVolatility3F(calibrator, report, impliedT, impliedS, out tGrid, out sGrid);
                    SetModelVolatility();
                    // Counts each new model volatility.
                    calibrationIdx++;
                }
            }
        }

        /// <summary>
        /// Calculates the instantaneous volatility term structure given the implied ATM term structures
        /// </summary>
        /// <param name="calibrator">Suitable calibrator, not necessarily to this model</param>
        /// <param name="report">The report holder object which is filled up by the calibration routine</param>
        /// <param name="impliedT">Input implied times</param>
        /// <param name="impliedS">Input implied FX volatilities</param>
        /// <param name="tGrid">Calibrated model time grid</param>
        /// <param name="sGrid">Calibrated instantaneous FX volatilities</param>
        public static void InstantaneousVolatility3F(ParametricLVHWCalibration calibrator, BlackFXCalibrationReport report,
                                                     double[] impliedT, double[] impliedS, 
                                                     out double[] tGrid, out double[] sGrid)
        {
            // The model grid adds t = 0 in front of the implied pillars. For example, 4 pillars
            // give 5 grid points and 4 fit reports.
            int nGrid = impliedT.Length + 1;
            var fitReports = new BlackFXFitReport[nGrid - 1];
            for (int i = 0; i < nGrid - 1; i++)
            {
                fitReports[i] = new BlackFXFitReport();
            }

            calibrator.InstantaneousBlack3F(impliedT, impliedS, out tGrid, out sGrid, fitReports);
            report.FitReports = fitReports;
        }

        /// <summary>
        /// After a calibration, provide a XML file with the results
        /// </summary>
        public override void PublishCalibrationReport(string xmlFile)
        {
            if ( report != null )
                XmlManager.Serialize(xmlFile, report);
        }
    }
}
