/*
 * Models FX as a Merton jump-diffusion for Monte Carlo pricing. Set creates the process and, when
 * calibration is off, loads four user parameters (sigma, lambda, jump amplitude, jump vol).
 * Calibrate fits a jump surface of type "Merton" or "Merton++" and passes its constant volatility
 * and three jump parameters to the process. In the time-dependent case it passes zero volatility
 * and attaches the diffusion term structure separately. SetMonteCarloSimulation must run before
 * SetTimeGrid and BuildMonteCarloPath, because both use bm.
 */
using System;
using System.Linq;
using TalriTia.Market;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    /// <summary>
    /// FX model represented by a jump diffusion (merton) process
    /// </summary>
    public class MertonFX : FXModel
    {
        private SingleBrownianPath bm;
        private MertonProcess process;
        private string subType;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="unique"></param>
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            // The process is created on every Set call, so parameters from an earlier calibration
            // are discarded.
            process = new MertonProcess(this);

            if (!CalibrateModel)
            {
                // Parameter values are taken in the order of UserParameters. The default layout is
                // Sigma, Lambda, J, JVol.
                var pars = UserParameters.Parameters.Select(x => x.Value).ToArray();

                // Scale percentages to units
                pars[0] /= 100.0;
                // Only indices 0, 2 and 3 (Sigma, J, JVol) are divided. Lambda at index 1 is used
                // as entered, so Sigma 10 becomes 0.10 while Lambda 2 stays 2.
                pars[2] /= 100.0;
                pars[3] /= 100.0;

                process.SetParameters(pars);
            }

            // subType is passed to CalibrateZeroSurface to choose between the constant and
            // time-dependent jump surfaces.
            subType = TimeDependent ? "Merton++" : "Merton";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mktDate"></param>
        public override void Calibrate(Date mktDate)
        {
            // When CalibrateModel is false this does nothing and the user parameters loaded in Set
            // remain.
            if (CalibrateModel && NeedsCalibration(mktDate))
            {
                // Calibrate jump surface at maturity points 
                var jumpSurface = (MertonSurface)((FXSurface) volSurface).CalibrateZeroSurface(subType);

                double[] jumpParameters = jumpSurface.JumpParameters();
                double[] pars = new double[4];

                // With a time-dependent diffusion the constant volatility slot is zero; the
                // volatility comes from the BlackVolatility attached below.
                pars[0] = TimeDependent ? 0.0 : jumpSurface.ConstantVol();

                // The first three jump parameters fill slots 1-3, matching the Lambda, J, JVol
                // order used for user input.
                for (int idx = 0; idx < 3; idx++)
                {
                    pars[idx + 1] = jumpParameters[idx];
                }

                process.SetParameters(pars);

                // Check is this is a time dependent vol
                if (TimeDependent)
                {
                    double[] times;
                    double[] vols;

                    // The surface's diffusion term structure is handed over as a BlackVolatility
                    // built on those times and vols.
                    jumpSurface.DiffusionGrid(out times, out vols);

                    BlackVolatility bVol = new BlackVolatility();

                    bVol.SetParameters(times, vols);

                    process.SetTimeDependency(bVol);
                }

                // Counted only when a calibration actually ran.
                calibrationIdx++;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tGrid"></param>
        /// <param name="isSubModel"></param>
        public override void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            process.SetDiscretizationGrid(tGrid);
            bm.SetTimeGrid(tGrid);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int NumberFactors()
        {
            // Two factors per path, one more than the local-volatility model.
            return 2;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="payoff"></param>
        /// <returns></returns>
        public override double Rate(ModelPayoff payoff)
        {
            // The process state at the payoff's fixing index on the current path is passed to the
            // payoff to compute its coupon.
            return payoff.MCCoupon(process.StateVariables(payoff.FixingIdx()));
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
        /// <param name="simulation"></param>
        public override void SetMonteCarloSimulation(MCEngine simulation)
        {
            bm = simulation.BrownianPath();
        }

        /// <summary>
        /// 
        /// </summary>
        public string SpotDiscretization { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool TimeDependent { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public MertonParameters UserParameters { get; set; }
    }

    /// <summary>
    /// Fit to the UI client
    /// </summary>
    public class MertonParameters
    {
        /// <summary>
        /// 
        /// </summary>
        public MertonParameters()
        {
            // The default constructor sets all four values to zero.
            const double zero = 0.0;

            ModelParameter[] pars = new ModelParameter[4]
            {
                new ModelParameter { ID = "Sigma", Description="ATM Vol", Value = zero },
                new ModelParameter { ID = "Lambda", Description="Frequency", Value = zero },
                new ModelParameter { ID = "J", Description = "Amplitude", Value = zero },
                new ModelParameter { ID = "JVol", Description="Jump Vol", Value = zero }
            };

            Parameters = pars;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="p_"></param>
        public MertonParameters(double[] p_)
        {
            // Exactly four values are required, in the order Sigma, Lambda, J, JVol.
            if (p_.Length != 4)
                throw new Exception("Invalid size for Merton parameters");

            ModelParameter[] pars = new ModelParameter[4]
            {
                new ModelParameter { ID = "Sigma", Description = "ATM Vol", Value = p_[0] },
                new ModelParameter { ID = "Lambda", Description="Frequency", Value = p_[1] },
                new ModelParameter { ID = "J", Description = "Amplitude", Value = p_[2] },
                new ModelParameter { ID = "JVol", Description = "Jump Vol", Value = p_[3] }
            };

            Parameters = pars;
        }

        public ModelParameter[] Parameters { get; set; }
    }
}
