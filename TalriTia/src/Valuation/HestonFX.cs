/*
 * Configures a Heston or time-dependent Heston FX model on a HestonProcess. Without calibration,
 * Set passes the user's five parameters to the process once. With calibration, Calibrate refits
 * the FX surface to a Heston surface whenever recalibration is due and passes the fitted
 * parameters to the process. For the time-dependent variant it also passes a time grid with
 * matching phi values. HestonParameters fixes the order Sigma, Rho, Theta, A, Gamma.
 */
using System;
using System.Linq;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Market;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    public class HestonFX : StochasticVolatilityFX
    {
        public string VolatilityDiscretization { get; set; }
        public bool TimeDependent { get; set; }
        public HestonParameters UserParameters { get; set; }
        private double[] parameters;
        private string subType;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            process = new HestonProcess(this);
            if (!CalibrateModel)
            {
                // The order follows HestonParameters, so index 0 is Sigma and index 1 is Rho.
                this.parameters = UserParameters.Parameters.Select(x => x.Value).ToArray();
                // Sigma and Rho are divided by 100, so a user Sigma of 20 reaches the process as
                // 0.20; the other three are used as given.
                this.parameters[0] = this.parameters[0] / 100.0;
                this.parameters[1] = this.parameters[1] / 100.0;
                process.SetParameters(this.parameters);
            }
            // Names the surface type fitted in Calibrate: "Heston++" when TimeDependent, otherwise
            // "Heston".
            subType = this.TimeDependent ? "Heston++" : "Heston";
        }

        public override void Calibrate(Date mktDate)
        {
            if (CalibrateModel && NeedsCalibration(mktDate))
            {
                HestonSurface surface = (HestonSurface)((FXSurface)volSurface).CalibrateZeroSurface(subType);
                // Fitted parameters go to the process without the division by 100 that is applied
                // to user input.
                this.parameters = surface.Parameters();
                process.SetParameters(this.parameters);
                if (TimeDependent)
                {
                    double[] grid;
                    double[] phiGrid;
                    // Only the time-dependent fit supplies the phi grid, which is passed on to the
                    // process.
                    surface.PhiGrid(out grid, out phiGrid);
                    ((HestonProcess)process).SetTimeDependency(grid, phiGrid);
                }
                calibrationIdx++;
            }

        }

    }

    public class HestonParameters
    {
        public HestonParameters()
        {
            // All five parameters default to 0.
            Parameters = new ModelParameter[5];
            double defaultParameters = 0.0;
            Parameters[0] = new ModelParameter() { ID = "Sigma", Description = "Sigma", Value = defaultParameters };
            Parameters[1] = new ModelParameter() { ID = "Rho", Description = "Correlation", Value = defaultParameters };
            Parameters[2] = new ModelParameter() { ID = "Theta", Description = "Vol shit", Value = defaultParameters };
            Parameters[3] = new ModelParameter() { ID = "A", Description = "Vol mean reversion", Value = defaultParameters };
            Parameters[4] = new ModelParameter() { ID = "Gamma", Description = "Volvol", Value = defaultParameters };
        }
        public HestonParameters(double[] p_)
        {
            // Exactly five values are required, in the order Sigma, Rho, Theta, A, Gamma.
            if (p_.Length != 5)
                throw new Exception("Invalid size for Heston parameters");
            Parameters = new ModelParameter[5];
            Parameters[0] = new ModelParameter() { ID = "Sigma", Description = "Sigma", Value = p_[0] };
            Parameters[1] = new ModelParameter() { ID = "Rho", Description = "Correlation", Value = p_[1] };
            Parameters[2] = new ModelParameter() { ID = "Theta", Description = "Vol shit", Value = p_[2] };
            Parameters[3] = new ModelParameter() { ID = "A", Description = "Vol mean reversion", Value = p_[3] };
            Parameters[4] = new ModelParameter() { ID = "Gamma", Description = "Volvol", Value = p_[4] };
        }
        public ModelParameter[] Parameters { get; set; }
    }
}
