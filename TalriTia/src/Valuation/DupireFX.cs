/*
 * Builds an FX model whose spot follows a local-volatility process calibrated from the market
 * volatility surface. Set creates the process from DiscretizationScheme, and Calibrate replaces
 * modelVol with a Dupire surface built by DupireFXCalibration. The base class then ties modelVol,
 * the process and the Brownian path together. Calibrate and SetMonteCarloSimulation must both run
 * before SetTimeGrid, because SetTimeGrid reads modelVol and bm. BuildMonteCarloPath then fills
 * each path, and Rate reads it.
 */
using System;
using TalriTia.Market;
using TalriTia.Processes;
using TalriTia.Maths.BrownianPaths;

namespace TalriTia.Valuation
{
    public class DupireFX : LocalVolatilityFXModel
    {
        private DupireFXCalibration calibrator;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            // Default scheme
            process = new LocalVolatilityProcess(DiscretizationScheme);
        }

        public override void Calibrate(Date mktDate)
        {
            // Calibrating is mandatory: if CalibrateModel is false the call throws. If it is true,
            // a new surface is built only when NeedsCalibration reports one is due for mktDate.
            if (CalibrateModel)
            {
                if (NeedsCalibration(mktDate))
                {
                    calibrator = new DupireFXCalibration(volSurface, Calibration);

                    modelVol = calibrator.Calibrate(mktDate);
                    // Incremented only after a surface has actually been rebuilt, so skipped calls
                    // leave the counter unchanged.
                    calibrationIdx++;
                }
            }
            else throw new Exception("Dupire model cannot be used without calibration");
        }

        public override void PublishCalibrationReport(string xmlFile)
        {
            // Does nothing until Calibrate has run a calibration, because only then is calibrator
            // assigned.
            if (calibrator != null) calibrator.PublishReport(xmlFile);
        }

        public DupireFXCalibrationConfiguration Calibration { get; set; }
    }

    public abstract class LocalVolatilityFXModel : FXModel
    {
        /// <summary>
        /// 
        /// </summary>
        protected LocalVolatility modelVol;

        /// <summary>
        /// 
        /// </summary>
        protected LocalVolatilityProcess process;

        /// <summary>
        /// 
        /// </summary>
        protected SingleBrownianPath bm;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tGrid"></param>
        /// <param name="isSubModel"></param>
        public override void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            // The volatility grid is set first because the process is given modelVol when its own
            // discretization grid is built.
            modelVol.SetTimeGrid(tGrid);
            process.SetDiscretizationGrid(tGrid, modelVol);
            bm.SetTimeGrid(tGrid);
        }

        /// <summary>
        /// There are no stochastic volatilities for this model
        /// </summary>
        /// <returns></returns>
        public override int NumberFactors()
        {
            // A single factor, so each path needs only one Brownian driver.
            return 1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="payoff"></param>
        /// <returns></returns>
        public override double Rate(ModelPayoff payoff)
        {
            // The process value at the payoff's fixing index on the current path is handed to the
            // payoff to turn into a coupon.
            return payoff.MCCoupon(process.ReducedSpot(payoff.FixingIdx()));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="simulation"></param>
        public override void SetMonteCarloSimulation(MCEngine simulation)
        {
            bm = simulation.BrownianPath();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="uniforms"></param>
        public override void BuildMonteCarloPath(double[] uniforms)
        {
            process.BuildMonteCarloPath(uniforms, bm);
        }

        /// <summary>
        /// 
        /// </summary>
        public string DiscretizationScheme { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool FirstStepByDistribution { get; set; }
    }
}
