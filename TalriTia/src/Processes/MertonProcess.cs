/*
 * Simulates one path of a reduced FX spot starting at 1 under a log-normal diffusion with
 * log-normal jumps, recording the spot and the jump state at each grid time. The call order is
 * SetParameters, then optionally SetTimeDependency, then SetDiscretizationGrid, and then
 * BuildMonteCarloPath per path. SetParameters creates the jump process that SetDiscretizationGrid
 * needs, and it also clears time dependency.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
    public class MertonProcess
    {
        private int nGrid;
        private double[] tGrid;
        private double[] XGrid;
        private MertonSpotDiscretization spotDisc;
        private LogNormalJumpProcess jumpProcess;
        private double[] jumpGrid;
        private double[] stateVariables;
        private double sigma;
        private Boolean isTimeDependent;
        private BlackVolatility modelVol;
        private double[] volMC;
        private double[] varMC;
        private double s2;

        public MertonProcess(MertonFX model)
        {
            spotDisc = SpotDiscretization(model.SpotDiscretization);
        }

        /// <summary>
        /// p holds the flat volatility followed by the three arguments passed to the jump process.
        /// </summary>
        public void SetParameters(double[] p)
        {
            sigma = p[0];
            jumpProcess = new LogNormalJumpProcess(p[1], p[2], p[3]);
            s2 = System.Math.Pow(sigma, 2.0);
            isTimeDependent = false;
        }
        public void SetTimeDependency(BlackVolatility modelVol_)
        {
            modelVol = modelVol_;
            isTimeDependent = true;
        }
        /// <summary>
        /// With time-dependent volatility, each step's total variance is read once and turned into
        /// a step volatility; for example 0.01 over dt = 0.25 gives 0.2.
        /// </summary>
        public void SetDiscretizationGrid(double[] tGrid_)
        {
            this.nGrid = tGrid_.Length;
            this.tGrid = tGrid_.Copy();
            XGrid = new double[nGrid];
            jumpGrid = new double[nGrid];
            stateVariables = new double[2];
            jumpProcess.SetDiscretizationGrid(this.tGrid);
            if (isTimeDependent)
            {
                modelVol.SetTimeGrid(this.tGrid);
                volMC = new double[nGrid - 1];
                varMC = new double[nGrid - 1];
                for (int j = 0; j < nGrid - 1; j++)
                {
                    varMC[j] = modelVol.Variance(j, 0);
                    volMC[j] = System.Math.Sqrt(varMC[j] / (tGrid[j + 1] - tGrid[j]));
                }
            }
        }

        /// <summary>
        /// Log-Euler step with half the step variance as drift and the Brownian increment scaled by
        /// the volatility. The jump is applied after the diffusion, and the first step measures dt
        /// from 0.
        /// </summary>
        public void BuildMonteCarloPath(double[] uniform, SingleBrownianPath bm)
        {
            double st0 = 1.0;
            double jump = 0.0;
            this.XGrid[0] = st0;
            this.jumpGrid[0] = jump;
            double oldTime = 0.0;

            bm.BuildPath(uniform);
            for (int j = 1; j < this.nGrid; j++)
            {
                double time = tGrid[j];
                double dt = time - oldTime;
                switch (spotDisc)
                {
                    case MertonSpotDiscretization.Euler:
                        double v = isTimeDependent ? this.volMC[j - 1] : sigma;
                        double drift = 0.5 * (isTimeDependent ? this.varMC[j - 1] : s2 * dt);
                        double w = bm.GetIncrement(j - 1);
                        st0 *= System.Math.Exp(-drift + v * w);
                        jumpProcess.Evolve(ref st0, ref jump, dt);
                        break;
                    default:
                        throw new System.Exception("Unknown discretization scheme in Merton path");
                }
                this.XGrid[j] = st0;
                this.jumpGrid[j] = jump;
                oldTime = time;
            }
        }

        /// <summary>
        /// Returns the shared buffer: the spot first, then the jump state.
        /// </summary>
        public double[] StateVariables(int idx)
        {
            stateVariables[0] = XGrid[idx];
            stateVariables[1] = jumpGrid[idx];
            return stateVariables;
        }

        // Private methods

        private MertonSpotDiscretization SpotDiscretization(string type)
        {
            if (type == "Euler")
            {
                return MertonSpotDiscretization.Euler;
            }
            else
            {
                throw new System.Exception("Unknown spot discretization scheme in Merton model");
            }
        }
    }
}
