/*
 * Configures a SABR FX model on a SABRProcess. Without calibration, Set passes the user's four
 * parameters to the process once. With calibration, Calibrate refits the FX surface to a global
 * SABR surface whenever recalibration is due and passes the fitted parameters on. SABRParameters
 * fixes the order Alpha, Beta, Nu, Rho that both paths hand to the process.
 */
using System;
using System.Linq;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Market;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    public class SABRFX : StochasticVolatilityFX
    {
        public SABRParameters UserParameters { get; set; }
        private double[] parameters;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            process = new SABRProcess(this);
            if (!CalibrateModel)
            {
                this.parameters = UserParameters.Parameters.Select(x => x.Value).ToArray();
                // Alpha, Nu and Rho are divided by 100 while Beta stays as given; e.g. a Nu of 40
                // becomes 0.40.
                this.parameters[0] = this.parameters[0] / 100.0;
                this.parameters[2] = this.parameters[2] / 100.0;
                this.parameters[3] = this.parameters[3] / 100.0;
                process.SetParameters(this.parameters);
            }
        }

        public override void Calibrate(Date mktDate)
        {
            if (CalibrateModel && NeedsCalibration(mktDate))
            {
                GlobalSABRSurface surface = (GlobalSABRSurface)((FXSurface)volSurface).CalibrateZeroSurface("GlobalSABR");
                // Fitted values go straight to the process without the division by 100.
                this.parameters = surface.Parameters();
                process.SetParameters(this.parameters);
                calibrationIdx++;
            }

        }
    }

    public class SABRParameters
    {
        public SABRParameters()
        {
            // All four parameters default to 0.
            Parameters = new ModelParameter[4];
            double defaultParameters = 0.0;
            Parameters[0] = new ModelParameter() { ID = "Alpha", Description = "ATM Vol", Value = defaultParameters };
            Parameters[1] = new ModelParameter() { ID = "Beta", Description = "Beta", Value = defaultParameters };
            Parameters[2] = new ModelParameter() { ID = "Nu", Description = "Volvol", Value = defaultParameters };
            Parameters[3] = new ModelParameter() { ID = "Rho", Description = "Correlation", Value = defaultParameters };
        }
        public SABRParameters(double[] p_)
        {
            // Exactly four values are required, in the order Alpha, Beta, Nu, Rho.
            if (p_.Length != 4)
                throw new Exception("Invalid size for SABR parameters");
            Parameters = new ModelParameter[4];
            Parameters[0] = new ModelParameter() { ID = "Alpha", Description = "ATM Vol", Value = p_[0] };
            Parameters[1] = new ModelParameter() { ID = "Beta", Description = "Beta", Value = p_[1] };
            Parameters[2] = new ModelParameter() { ID = "Nu", Description = "Volvol", Value = p_[2] };
            Parameters[3] = new ModelParameter() { ID = "Rho", Description = "Correlation", Value = p_[3] };
        }
        public ModelParameter[] Parameters { get; set; }
    }
}
