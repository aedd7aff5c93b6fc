/*
 * Base for two-factor stochastic-volatility FX models that simulate through their process.
 * SetMonteCarloSimulation must run before SetTimeGrid and BuildMonteCarloPath, because it creates
 * the Brownian path they use.
 */
using TalriTia.Maths.BrownianPaths;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    public abstract class StochasticVolatilityFX : FXModel
    {
        protected StochasticVolatilityProcess process;
        private MultipleBrownianPath bm;
        
        public string SpotDiscretization { get; set; }
        public string CorrelationMethod { get; set; }
        
        public override void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            // The process and the Brownian path are given the same grid.
            process.SetDiscretizationGrid(tGrid);
            bm.SetTimeGrid(tGrid);
        }

        public override int NumberFactors()
        {
            return 2;
        }


        public override double Rate(ModelPayoff payoff)
        {
            // The coupon is read from the process state at the payoff's fixing index.
            return payoff.MCCoupon(process.StateVariables(payoff.FixingIdx()));
        }
        public override void BuildMonteCarloPath(double[] uniforms)
        {
            process.BuildMonteCarloPath(uniforms, bm);
        }
        public override void SetMonteCarloSimulation(MCEngine simulation)
        {
            bm = new MultipleBrownianPath(simulation.BrownianPathType, this.NumberFactors());
        }

    }
}
