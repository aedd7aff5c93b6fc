using TalriTia.Maths;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.RandomSequences;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    // Models
    public class HybridHeston : HybridFXIRModel
    {
        /// <summary>
        /// Sets the scheme to discritize the volatility of the index
        /// </summary>
        public string VolatilityDiscretization { get; set; }

        public HybridHestonParameters UserParameters { get; set; }

        private HestonIR domModel;    // auxiliary pointers to the Heston-IR model of each currency
        private HestonIR forModel;
        private HybridHestonSRProcess process;               // process for pay-off evaluation

        /// <summary>
        /// Set the model according to the data in the database.
        /// This is used when the model is fed to the Monte Carlo engine i.e.
        /// when calibration has been carried in the engine already
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            // The casts throw unless both sub-models are HestonIR. The process is built with this
            // model, so Set must run before any simulation call.
            base.Set(db, unique);
            domModel = (HestonIR)domesticModel;
            forModel = (HestonIR)foreignModel;
            process = new HybridHestonSRProcess(this);
        }


        protected override void CalibrateFX(Date date)
        {
            // No FX calibration exists here, so only preset parameters can be used. With
            // CalibrateModel false this does nothing.
            if ( CalibrateModel )
            {
                throw new System.NotImplementedException("HybridHeston:CalibrateFX");

            }
        }
    
 
        public override void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            domModel.SetTimeGrid(tGrid, true);
            forModel.SetTimeGrid(tGrid, true);
            // Unlike the local-vol hybrid, the process gets no volatility object with its grid.
            process.SetDiscretizationGrid(tGrid);
            bm.SetTimeGrid(tGrid);
        }

        /// <summary>
        /// Initializes the brownian driver; its factors stay independent, as the process
        /// correlates the increments itself.
        /// </summary>
        public override void SetMonteCarloSimulation(MCEngine simulation)
        {
            bm = new MultipleBrownianPath(simulation.BrownianPathType, NumberFactors());
        }

        /// <summary>
        /// Number of factors that define the stochastic processes of this model
        /// </summary>
        public override int NumberFactors()
        {
            // The FX leg uses two factors here, against one in the local-vol hybrid.
            return 2 + domesticModel.NumberFactors() + foreignModel.NumberFactors();
        }


        /// <summary>
        /// Calculates the index under this model given the current state of the process
        /// </summary>
        public override double Index(ModelIndex index)
        {
            // Index always throws, so only Rate-based payoffs can be priced with this model.
            throw new System.NotImplementedException("Index");
        }


        /// <summary>
        /// Calculates the pay-off under this model given the current state of the process
        /// </summary>
        public override double Rate(ModelPayoff payoff)
        {
            return payoff.MCCoupon(process.StateVariables(payoff.FixingIdx()));
        }


    /// <summary>
    /// Generates the state variables for a Monte Carlo path
    /// </summary>
    public override void BuildMonteCarloPath(double[] uniforms)
        {
            // The whole model is passed, so the process reads its parameters and sub-models
            // itself.
            process.BuildMonteCarloPath(uniforms, bm, this);
        }

        /// <summary>
        /// Returns the domestic (short-rate) model used in this hybrid model
        /// </summary>
        public HestonIR DomesticModel()
        {
            return domModel;
        }

        /// <summary>
        /// Returns the foreign (short-rate) model used in this hybrid model
        /// </summary>
        public HestonIR ForeignModel()
        {
            return forModel;
        }
    }

    public class HybridHestonParameters
    {
        public ModelParameter[] Parameters { get; set; }

        public HybridHestonParameters()
        {
            // All eight parameters default to 0.0 until overwritten.
            double zero = 0.0;
            Parameters = new [] 
                        {new ModelParameter { ID = "Sigma", Description = "Sigma", Value = zero},
                         new ModelParameter { ID = "Theta", Description = "Vol shift", Value = zero},
                         new ModelParameter { ID = "Kappa", Description = "Vol mean reversion", Value = zero},
                         new ModelParameter { ID = "Gamma", Description = "Volvol", Value = zero},
                         new ModelParameter { ID = "Rho", Description = "Correlation", Value = zero},
                         new ModelParameter { ID = "Sigma1", Description = "Sigma1", Value = zero},
                         new ModelParameter { ID = "Sigma2", Description = "Sigma2", Value = zero},
                         new ModelParameter { ID = "Etadf", Description = "Etadf", Value = zero}};
        }

    }

}
