/*
 * Runs an FX model by Monte Carlo. Set builds a GenericProcess and maps the ModelType string to a
 * GenericModelType. Calibrate fits parameters to the FX volatility surface and loads them into
 * that process. SetMonteCarloSimulation creates the two-factor Brownian path that SetTimeGrid and
 * BuildMonteCarloPath rely on, so it must be called first. Rate then prices a payoff from the
 * process state. GenericParameters holds the seven named model parameters.
 */
using System;
using TalriTia.Market;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    public class GenericFX : FXModel
    {
        /// <summary>
        /// Null until SetMonteCarloSimulation runs; SetTimeGrid and BuildMonteCarloPath dereference
        /// it.
        /// </summary>
        private MultipleBrownianPath bm;
        private GenericProcess process;
        /// <summary>
        /// Set fills this from ModelType, and Calibrate passes it to GenericFXCalibration.
        /// </summary>
        private GenericModelType modelType;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            process = new GenericProcess(this);
            
            // There is no user-parameter path, so the model refuses to run uncalibrated.
            if (!CalibrateModel) throw new Exception("Generic FX model must be calibrated");

            // ModelType must match one of these names exactly; anything else throws.
            switch (ModelType)
            {
                case "SABR":
                    // The name "SABR" selects the Diffusion type, while the other two names map to
                    // enum members of the same name.
                    modelType = GenericModelType.Diffusion;
                    break;
                case "Jump":
                    modelType = GenericModelType.Jump;
                    break;
                case "JumpSABR":
                    modelType = GenericModelType.JumpSABR;
                    break;
                default:
                    throw new Exception("Unknown FX model type");
            }
        }

        public override void Calibrate(Date mktDate)
        {
            // When the flag is set but NeedsCalibration returns false, the process keeps the
            // parameters it already holds.
            if (CalibrateModel && NeedsCalibration(mktDate))
            {
                // volSurface is cast to FXSurface, so any other surface type makes this cast
                // throw.
                GenericFXCalibration cali = new GenericFXCalibration(Calibration, modelType, (FXSurface)volSurface);

                // The calibration returns both a flat parameter array and GenericParameters
                // objects, and the process receives both together.
                cali.Calibrate(out double[] parameters, out GenericParameters[] symbolicParameters);
                
                process.SetParameters(parameters, symbolicParameters);

                // calibrationIdx advances only after the process holds the new parameters.
                calibrationIdx++;
            }
        }

        public override void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            // The process and the Brownian path get the same grid, so the path increments line up
            // with the process steps.
            process.SetDiscretizationGrid(tGrid);
            // bm is created only in SetMonteCarloSimulation, which must run before this.
            bm.SetTimeGrid(tGrid);
        }

        public override int NumberFactors()
        {
            // Two Brownian factors; the same count sizes the MultipleBrownianPath below.
            return 2;
        }

        public override double Rate(ModelPayoff payoff)
        {
            // The process state at the payoff's fixing index is handed to the payoff, which
            // computes its own coupon from it.
            return payoff.MCCoupon(process.StateVariables(payoff.FixingIdx()));
        }

        public override void BuildMonteCarloPath(double[] uniforms)
        {
            // Each call builds one path from the given uniforms, using the Brownian path and the
            // grid set earlier.
            process.BuildMonteCarloPath(uniforms, bm);
        }

        public override void SetMonteCarloSimulation(MCEngine simulation)
        {
            bm = new MultipleBrownianPath(simulation.BrownianPathType, NumberFactors());
        }

        public string SpotDiscretization { get; set; }

        public string ModelType { get; set; }

        public GenericFXCalibrationConfig Calibration { get; set; }
    }

    public class GenericParameters
    {
        /// <summary>
        /// Every parameter starts at zero, so a default instance only names the seven slots.
        /// </summary>
        public GenericParameters()
        {
            const double zero = 0.0;

            // Keep the order alpha, beta, nu, rho, Poisson mean, J0, JVol, which is the same order
            // GenericFXObjective.SetParameters reads by position.
            ModelParameter[] pars = new ModelParameter[7]
            {
                new ModelParameter { ID = "Alpha", Description = "ATM Vol", Value = zero },
                new ModelParameter { ID = "Beta", Description = "Beta", Value = zero },
                new ModelParameter { ID = "Nu", Description = "Volvol", Value = zero },
                new ModelParameter { ID = "Rho", Description = "Correlation", Value = zero },
                new ModelParameter { ID = "Lambda", Description = "Poisson mean", Value = zero },
                new ModelParameter { ID = "J0", Description = "Jump mean", Value = zero },
                new ModelParameter { ID = "JVol", Description = "Jump vol", Value = zero }
            };

            Parameters = pars;
        }

        /// <summary>
        /// Entries are read by position, so p_[0] becomes Alpha and p_[6] becomes JVol.
        /// </summary>
        public GenericParameters(double[] p_)
        {
            // Any other length throws, so all seven entries are required even when jumps or
            // stochastic vol are unused.
            if (p_.Length != 7)
                throw new Exception("Invalid size for SABR parameters");
            
            ModelParameter[] pars = new ModelParameter[7]
            {
                new ModelParameter { ID = "Alpha", Description = "ATM Vol", Value = p_[0] },
                new ModelParameter { ID = "Beta", Description = "Beta", Value = p_[1] },
                new ModelParameter { ID = "Nu", Description = "Volvol", Value = p_[2] },
                new ModelParameter { ID = "Rho", Description = "Correlation", Value = p_[3] },
                new ModelParameter { ID = "Lambda", Description = "Poisson mean", Value = p_[4] },
                new ModelParameter { ID = "J0", Description = "Jump mean", Value = p_[5] },
                new ModelParameter { ID = "JVol", Description = "Jump vol", Value = p_[6] }
            };

            Parameters = pars;
        }

        /// <summary>
        /// Both constructors fill this with seven entries in the same order.
        /// </summary>
        public ModelParameter[] Parameters { get; set; }
    }
}
