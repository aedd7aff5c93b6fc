using System;
using System.Linq;
using System.Xml.Serialization;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.RandomSequences;


namespace TalriTia.Valuation
{
    // DDHW
    /// <summary>
    /// Calibration of Hybrid model with parametric Displaced-Diffusion vol and short rate Hull-White models
    /// </summary>
    public class DDHW : ParametricLVHWModel, ParametricSkewModel
    {
        #region Properties visible from XML file
        /// <summary>
        /// Threshold for the Displaced-Diffusion process
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// Specifies whether the given parameters are instantaneous or implied
        /// </summary>
        public string GivenParameterType { get; set; } // "Instantaneous", "Implied"

        /// <summary>
        /// Correct the formula that derives the implied volatility given the instantaneous one
        /// as suggested in Piterbarg's article
        /// </summary>
        public bool CorrectPiterbarg { get; set; }

        /// <summary>
        /// Available parameters for the given type
        /// </summary>
        public SBPillar[] Parameters { get; set; }

        #endregion

        private DDFXCalibrationReport report;
        private ParametricLVHWCalibration calibrator;
        private string pType;

        protected double[] tGrid;
        protected double[] sGrid;
        protected double[] bGrid;
        private double[] impliedT, impliedS, impliedB; // in case that skew term structure is "given"

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            // Upper-casing makes the type case-insensitive; a null GivenParameterType throws here.
            pType = GivenParameterType.ToUpper();

            // Calibrator will be needed 
            calibrator = new ParametricLVHWCalibration(volSurface, domesticModel, foreignModel, 
                                                       DomForCorrelation, DomFXCorrelation, ForFXCorrelation, CorrectPiterbarg);

            if (!CalibrateModel)
            {
                // Implied times must exceed 1e-8, and instantaneous grids must start at 0 within
                // 1e-8. An empty Parameters array fails at the first index.
                const double dtThreshold = 1.0e-08;

                //calibrate vol
                if ( pType == "IMPLIED" )
                {
                    // given term structure
                    impliedT = Parameters.Select(x => x.T).ToArray();
                    if ( impliedT[0] < dtThreshold )
                        throw new Exception("Implied time grid cannot start at or below 0");
                    impliedS = Parameters.Select(x => x.S).ToArray();
                    impliedB = Parameters.Select(x => x.B).ToArray();
                }
                else if (pType == "INSTANTANEOUS")
                {
                    // there is only one parameter (with a typical structure)
                    tGrid = Parameters.Select(x => x.T).ToArray();
                    if (!tGrid[0].EqualTo(0.0,dtThreshold))
                        throw new Exception("Instantaneous time grid must start at 0");
                    sGrid = Parameters.Select(x => x.S).ToArray();
                    bGrid = Parameters.Select(x => x.B).ToArray();
                    // With no report, nothing is published for given instantaneous parameters.
                    report = null;
                    SetModelVolatility();
                }
                else
                {
                    throw new Exception("Invalid calibration type for hybrid DD/CEV");
                }
                
            }
        }

        protected virtual void SetModelVolatility()
        {
            // set volatility
            DDVolatility localVolatility = new DDVolatility(Threshold);
            localVolatility.SetParameters(tGrid, sGrid, bGrid);
            modelVol = localVolatility;
        }

        /// <summary>
        /// Calibrates the FX distribution
        /// </summary>
        protected override void CalibrateFX(Date date, bool rateModelsChanged)
        {
            // && binds tighter than ||: this runs when calibrating, or for given implied
            // parameters. Given instantaneous grids are never re-solved.
            if ( CalibrateModel || ! CalibrateModel && pType == "IMPLIED" )
            {
                bool needsRecalibration = rateModelsChanged;
                if ( CalibrateModel )
                {
                    // rates calibrated or surface calibrated
                    bool surfaceRecalibrated = SurfaceRecalibrated(date);
                    needsRecalibration |= surfaceRecalibrated;

                    // extract the implied term structures from the recalibrated surface
                    if (surfaceRecalibrated)
                    {
                        // get the implied parameters for this model
                        ParametricVolatilityFXCalibration.ImpliedDD((TalriTia.Market.DDSurface)((TalriTia.Market.FXSurface) volSurface).CalibrateZeroSurface("DD"), out impliedT, out impliedS, out impliedB);
                    }
                }

                // if either the rates or the surface has been re-calibrated
                if ( needsRecalibration )
                {
                    report = new DDFXCalibrationReport();
                    // Solves sGrid first, then bGrid, and fills the report directly.
                    calibrator.InstantaneousDD3F(impliedT, impliedS, impliedB, out tGrid, out sGrid, out bGrid, report);
                    SetModelVolatility();

                   // Counts each new model volatility.
                   calibrationIdx++;
                }
            }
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

    // CEVHW
    /// <summary>
    /// Calibration of Hybrid model with parametric CEV vol and short rate Hull-White models 
    /// </summary>
    public class CEVHW : DDHW
    {
        /// <summary>
        /// Set volatility parameters
        /// </summary>
        protected override void SetModelVolatility()
        {
            // set volatility
            CEV localVolatility = new CEV(Threshold);
            // CEVHW reuses DDHW's calibration and grids; only the volatility object differs.
            localVolatility.SetParameters(tGrid, sGrid, bGrid);
            modelVol = localVolatility;
        }
    }
}
