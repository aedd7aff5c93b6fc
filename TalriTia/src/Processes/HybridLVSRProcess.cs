/*
 * Simulates one path of a reduced FX spot starting at 1 under local volatility, with domestic and
 * foreign one-factor short rates and optional jumps, on the grid and scheme held by the base
 * class. SetJumps has to come before SetDiscretizationGrid, which sizes the state buffer and hands
 * the grid to the jump process. In each step the domestic rate moves first, then local variance is
 * read at the current spot, and that volatility and correlation go into the foreign rate
 * increment. The spot then moves under the domestic minus foreign rate drift, and a jump is
 * applied last.
 */
using TalriTia.Maths;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
    // Base class for Monte Carlo process 
    public class HybridLVSRProcess : LocalVolatilityProcess
    {
        private double[] xdGrid;
        private double[] xfGrid;
        private double[] jumpGrid;
        private double[] stateVariables;
        private LinearInterpolation interpolation;
        private JumpProcess jumpProcess;      

        public HybridLVSRProcess(string type) : base(type)
        {
        }

        public void SetJumps(JumpProcess jumpProcess_)
        {
            jumpProcess = jumpProcess_;
        }

        public override void SetDiscretizationGrid(double[] tGrid_, LocalVolatility modelVol_)
		{
            base.SetDiscretizationGrid(tGrid_, modelVol_);
            xdGrid = new double[nGrid];
            xfGrid = new double[nGrid];
            // Three state slots, or four when a jump process is present.
            stateVariables = jumpProcess == null ? new double[3] : new double[4];
            interpolation = new LinearInterpolation(1.0000000000000002e-14);
            jumpGrid = new double[nGrid];
            if (jumpProcess != null)
            {
                jumpProcess.SetDiscretizationGrid(tGrid);
            }
        }

        /// <summary>
        /// Order: spot, domestic state, foreign state, then the jump if present. Returns the same
        /// shared buffer each call.
        /// </summary>
        public double[] StateVariables(int idx)
        {
            stateVariables[0] = this.XGrid[idx];
            stateVariables[1] = this.xdGrid[idx];
            stateVariables[2] = this.xfGrid[idx];
            if (jumpProcess != null)
            {
                stateVariables[3] = jumpGrid[idx];
            }
            return stateVariables;
        }

        /// <summary>
        /// Spot between grid times by linear interpolation on the current path.
        /// </summary>
        public double ReducedSpot(double t)
        {
            return interpolation.Interpolate(t, this.tGrid, this.XGrid, false);
        }

        public virtual void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm, ShortRate1FModel domModel,
            ShortRate1FModel forModel, double forFXCorr)
        {
            double x0 = 0.0;
            double xd0 = 0.0;
            double Wd1 = 0.0;
            double xf0 = 0.0;
            double rf0 = 0.0;
            double Wf1 = 0.0;
            double st0 = 1.0;
            double Wf2 = 0.0;
            double sigmaSR = 0.0;
            double variance = 0.0;
            double jump = 0.0;
            double dt = 0.0;

            this.XGrid[0] = st0;
            this.xdGrid[0] = x0;
            this.xfGrid[0] = xf0;
            this.jumpGrid[0] = jump;

            double oldTime = 0.0;
            bm.BuildPath(uniform);

            for (int iTime = 1; iTime < this.nGrid; iTime++)
            {
                double time = this.tGrid[iTime];
                dt = time - oldTime;
                // Get Brownian increments
                Wd1 = bm.GetIncrement(iTime - 1, 0);
                Wf1 = bm.GetIncrement(iTime - 1, 1);
                Wf2 = bm.GetIncrement(iTime - 1, 2);
                // Evolve the domestic short rate
                domModel.Increment(dt, Wd1, x0, false, 0.0, 0.0, iTime, ref x0, ref xd0);
                // Get the variance
                variance = this.modelVol.Variance(iTime - 1, st0);
                // Variance is the total over the step, so dividing by dt gives an annual
                // volatility: 0.0025 over dt = 0.25 gives 0.1.
                sigmaSR = System.Math.Sqrt(variance / dt);
                forModel.Increment(dt, Wf1, xf0, true, sigmaSR, forFXCorr, iTime, ref xf0, ref rf0);
                // Spot drift is the domestic rate output minus the foreign rate output. A scheme
                // outside these branches leaves st0 unchanged for the step.
                double drift = xd0 - rf0;
                if (scheme == DiscretizationScheme.LogEuler)
                {
                    LogEuler(ref st0, dt, Wf2, drift, sigmaSR, variance);
                }
                else if (scheme == DiscretizationScheme.Euler)
                {
                    Euler(ref st0, dt, Wf2, drift, iTime);
                }
                else if (scheme == DiscretizationScheme.Milstein)
                {
                    Milstein(ref st0, dt, Wf2, drift, iTime);
                }
                else if (scheme == DiscretizationScheme.Milstein1p5)
                {
                    Milstein1p5(ref st0, dt, Wf2, drift, iTime);
                }
                else if (scheme == DiscretizationScheme.LogRungeKutta)
                {
                    LogRungeKutta(ref st0, dt, Wf2, drift, sigmaSR, variance, iTime);
                }
                if (this.jumpProcess != null)
                {
                    jumpProcess.Evolve(ref st0, ref jump, dt);
                    this.jumpGrid[iTime] = jump;
                }
                this.XGrid[iTime] = st0;
                // Stores x0, not xd0, as the domestic state, although the drift above uses xd0.
                this.xdGrid[iTime] = x0;
                this.xfGrid[iTime] = xf0;
                oldTime = time;
            }
        }
    }
}
