
namespace TalriTia.Valuation
{
    /// <summary>
    /// Represents the Parametric Local-Volatility + two Hull-White models
    /// </summary>
    public abstract class ParametricLVHWModel : HybridLVSRModel
    {
        /// <summary>
        /// Calibrates the FX distribution
        /// </summary>
        protected abstract void CalibrateFX(Date date, bool rateModelsChanged);

        /// <summary>
        /// The rate models are calibrated first because the FX solve reads their volatilities.
        /// </summary>
        public override void Calibrate(Date date)
        {
            // calibrates short rate models first
            bool rateModelsRecalibrated = RatesRecalibrated(date);
            
            // re-calibrate the FX, flagging whether the short rate models changed
            CalibrateFX(date, rateModelsRecalibrated);
        }

        // obligatory
        protected override void CalibrateFX(Date date)
        {
            // Treats the rate models as changed, so a re-solve is forced whenever the FX step
            // runs.
            CalibrateFX(date, true);
        }
    }
}
