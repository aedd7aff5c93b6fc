/*!
 * \class SRCalibrationConfiguration
 * 
 * Class for user-friendly setup of the short-rate models calibration
 * 
 */
namespace TalriTia.Valuation
{
    /// <summary>
    /// Holds all calibration configurations for any short-range model
    /// </summary>
    public class SRCalibrationConfiguration
    {
        /// <summary>
        /// Type of instrument used in the calibration: SWAPTION or FUTURE
        /// </summary>
        public string CalibrationInstrumentType { get; set; }

        /// <summary>
        /// Types of calibration: TARGETDATE or COTERMINAL
        /// </summary>
        public string SwaptionCalibrationType { get; set;}

        /// <summary>
        /// String for the trade date
        /// </summary>
        public string TradeDate { get; set; }

        /// <summary>
        /// t + CoTerminal for the fitted swaptions
        /// </summary>
        public Period CoTerminal { get; set; }

        /// <summary>
        /// Every property starts null. The constructor of SR1FCalibration reads
        /// CalibrationInstrumentType, and instrument selection reads the others, so set them before
        /// use.
        /// </summary>
        public SRCalibrationConfiguration() { }
    }
}
