using System;
using TalriTia.Maths;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.RandomSequences;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Represents the Local-Volatility + two stochastic short-rate hybrid models
    /// </summary>
    public abstract class HybridLVSRModel : HybridFXIRModel
    {
        public double DomForCorrelation { get; set; } // correlation between Domestic and Foreign
        public double DomFXCorrelation { get; set; }  // correlation between Domestic and FX
        public double ForFXCorrelation { get; set; }  // correlation between Foreign and FX
        /// <summary>
        /// Only "Cholesky" or "SVD" are accepted, matched case-sensitively; any other value makes
        /// SetCorrelationStructure throw.
        /// </summary>
        public string CorrelationMethod { get; set; } // how the correlation matrix is build

        protected LocalVolatility modelVol;                // model local volatility
        protected HybridLVSRProcess process;               // process for pay-off evaluation
        protected ShortRate1FModel domModel;               // domestic short rate model
        protected ShortRate1FModel forModel;               // foreign short rate model

        /// <summary>
        /// Set the model according to the data in the database.
        /// This is used when the model is fed to the Monte Carlo engine i.e.
        /// when calibration has been carried in the engine already
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // The casts throw InvalidCastException unless both sub-models are ShortRate1FModel.
            domModel = (ShortRate1FModel)domesticModel;
            forModel = (ShortRate1FModel)foreignModel;
            // The process is created here, so SetTimeGrid, Index and Rate need Set to have run
            // first.
            process = new HybridLVSRProcess(DiscretizationScheme);
        }

        /// <summary>
        /// The rate models and modelVol get the grid before the process, which is given modelVol.
        /// </summary>
        public override void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            // short rate models
            domesticModel.SetTimeGrid(tGrid, true);
            foreignModel.SetTimeGrid(tGrid, true);

            // vol model
            modelVol.SetTimeGrid(tGrid);

            // process discritization grid
            process.SetDiscretizationGrid(tGrid, modelVol);

            // brownian motion
            bm.SetTimeGrid(tGrid);
        }

        /// <summary>
        /// Number of factors that define the stochastic processes of this model
        /// </summary>
        public override int NumberFactors()
        {
            // One FX factor plus each rate model's factors. With one-factor rates this is 3, which
            // matches the 3x3 correlation built below.
            return 1 + domesticModel.NumberFactors() + foreignModel.NumberFactors();
        }

        /// <summary>
        /// Returns the domestic (short-rate) model used in this hybrid model
        /// </summary>
        public ShortRate1FModel DomesticModel()
        {
            return domModel;
        }

        /// <summary>
        /// Returns the foreign (short-rate) model used in this hybrid model
        /// </summary>
        public ShortRate1FModel ForeignModel()
        {
            return forModel;
        }

        /// <summary>
        /// Calculates the index under this model given the current state of the process
        /// </summary>
        public override double Index(ModelIndex index)
        {
            return index.MCValue(process.ReducedSpot(index.FixingTime()));
        }

        /// <summary>
        /// Calculates the pay-off under this model given the current state of the process
        /// </summary>
        public override double Rate(ModelPayoff payoff)
        {
            return payoff.MCCoupon(process.StateVariables(payoff.FixingIdx()));
        }

        /// <summary>
        /// Builds the correlation structure for the simulation given matrix and method
        /// </summary>
        private void SetCorrelationStructure()
        {
            // sets the correlation matrix and method
            if ( CorrelationMethod == "Cholesky" || CorrelationMethod == "SVD" )
            {
                // Index 0 is domestic, 1 is foreign and 2 is FX. The diagonal stays 1.0 from
                // Set(1.0).
                var correlation = new double[3][].SetSize(3).Set( 1.0);
                correlation[0][1] = DomForCorrelation;
                correlation[1][0] = correlation[0][1];
                correlation[0][2] = DomFXCorrelation;
                correlation[2][0] = correlation[0][2];
                correlation[1][2] = ForFXCorrelation;
                correlation[2][1] = correlation[1][2];

                bm.SetByCorrelation(correlation, CorrelationMethod);
            }
            else
            {
                throw new Exception("Invalid correlation method");
            }
        }

        /// <summary>
        /// Generates the state variables for a Monte Carlo path
        /// </summary>
        public override void BuildMonteCarloPath(double[] uniforms)
        {
            process.BuildMonteCarloPath(uniforms, bm, domModel, forModel, ForFXCorrelation);
        }

        /// <summary>
        /// Set explanatory variables
        /// </summary>
        public override double[][][] SetExplanatoryVariables(int nCalls, int nLSMC)
        {
            // Shape is nCalls x nLSMC x NumberFactors.
            return new double[nCalls][][].SetSize( nLSMC, NumberFactors());
        }

        /// <summary>
        /// Explanatory variables (Monte Carlo)
        /// </summary>
        public override double[] ExplanatoryVariables(double t)
        {
            // The order (FX, domestic, foreign) matches the overload below, which writes columns
            // 0, 1 and 2.
            return new [] {
                process.ReducedSpot(t),
                domModel.DriftLess(t),
                forModel.DriftLess(t)
            };
        }

        /// <summary>
        /// Explanatory variables
        /// </summary>
        public override void ExplanatoryVariables(int monIdx, int mcIdx, double t, double[][][] expVar)
        {
            expVar[monIdx][mcIdx][0] = process.ReducedSpot(t);
            expVar[monIdx][mcIdx][1] = domModel.DriftLess(t);
            expVar[monIdx][mcIdx][2] = forModel.DriftLess(t);
        }

        public override void SetMonteCarloSimulation(MCEngine simulation)
        {
            // bm must exist before SetCorrelationStructure, which calls bm.SetByCorrelation.
            bm = new MultipleBrownianPath(simulation.BrownianPathType, NumberFactors());
            SetCorrelationStructure();
        }
    }
}
