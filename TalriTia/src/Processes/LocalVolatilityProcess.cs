using System;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
    /// <summary>
    /// Monte Carlo simulation engine for processes with local volatility.
    /// </summary>
    public class LocalVolatilityProcess
    {
        /// <summary>
        /// Number of time grid points.
        /// </summary>
        protected int nGrid;

        /// <summary>
        /// Time grid.
        /// </summary>
        protected double[] tGrid;

        /// <summary>
        /// Reduced spot, i.e., forward divided by initial forward.
        /// </summary>
        protected double[] XGrid;

        /// <summary>
        /// Volatility model.
        /// </summary>
        protected LocalVolatility modelVol;

        /// <summary>
        /// Discretization scheme.
        /// </summary>
        protected DiscretizationScheme scheme;

        #region Constructor
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Discretization scheme.</param>
        public LocalVolatilityProcess(string type)
        {
            // Names are exact and case-sensitive; note the spelling "Milstein1.5".
            if (type == "LogEuler")
                scheme = DiscretizationScheme.LogEuler;
            else if(type == "Euler")
                scheme = DiscretizationScheme.Euler;
            else if (type == "Milstein")
                scheme = DiscretizationScheme.Milstein;
            else if (type == "Milstein1.5")
                scheme = DiscretizationScheme.Milstein1p5;
            else if (type == "LogRungeKutta")
                scheme = DiscretizationScheme.LogRungeKutta;
            else
                throw new System.Exception("Invalid discretization scheme: " + type);
        }

        #endregion

        #region Functions.

        /// <summary>
        /// Function to set the discretization time grid used in the MC simulation.
        /// </summary>
        /// <param name="tGrid_">Time grid.</param>
        public virtual void SetDiscretizationGrid(double[] tGrid_, LocalVolatility modelVol_)
        {
            nGrid = tGrid_.Length;
            // The grid is copied, so later changes to the caller's array do not affect the
            // simulation.
            tGrid = tGrid_.Copy<double>();
            XGrid = new double[nGrid];
            // The reduced spot starts at 1, and BuildMonteCarloPath never rewrites index 0.
            XGrid[0] = 1.0;
            modelVol = modelVol_;
        }

        /// <summary>
        /// Function to retrieve the reduced spot at a certain grid 
        /// </summary>
        /// <param name="idx">Grid index.</param>
        /// <returns>The model reduced spot.</returns>
        public double ReducedSpot(int idx)
        {
            return XGrid[idx];
        }

        /// <summary>
        /// Build the simulated path.
        /// </summary>
        /// <param name="uniform">Array of uniform random numbers.</param>
        /// <param name="bm">Brownian path to be used in the simulation.</param>
        public virtual void BuildMonteCarloPath(double[] uniform, SingleBrownianPath bm)
        {
            double x = 1.0;
            double prevTime = 0;
            bm.BuildPath(uniform);
            // The drift stays zero in this loop, so the reduced spot is simulated as driftless.
            // The protected overloads accept a nonzero drift.
            double integratedDrift = 0;
            for (int i = 1; i < nGrid; i++)
            {
                double time = tGrid[i];
                // prevTime starts at 0, so the first step spans 0 to tGrid[1]; tGrid[0] is taken
                // to be 0.
                double dt = time - prevTime;
                double dW = bm.GetIncrement(i - 1);
                // Only the first matching scheme runs. Every value set in the constructor has a
                // branch here.
                if (scheme == DiscretizationScheme.LogEuler)
                    LogEuler(ref x, dt, dW, integratedDrift, i);
                else if (scheme == DiscretizationScheme.Euler)
                    Euler(ref x, dt, dW, integratedDrift, i);
                else if (scheme == DiscretizationScheme.Milstein)
                    Milstein(ref x, dt, dW, integratedDrift, i);
                else if (scheme == DiscretizationScheme.Milstein1p5)
                    Milstein1p5(ref x, dt, dW, integratedDrift, i);
                else if (scheme == DiscretizationScheme.LogRungeKutta)
                    LogRungeKutta(ref x, dt, dW, integratedDrift, i);
                XGrid[i] = x;
                prevTime = time;
            }
        }

        /// <summary>
        /// Log-Euler discretization.
        /// </summary>
        /// <param name="x">Reduced spot.</param>
        /// <param name="dt">Time length.</param>
        /// <param name="dW">Brownian increment.</param>
        /// <param name="integratedDrift">Integrated drift of reduced spot.</param>
        /// <param name="timeIdx">Grid index in grid time array.</param>
        private void LogEuler(ref double x, double dt, double dW, double integratedDrift, int timeIdx)
        {
            // Variance for the step starting at grid index timeIdx - 1 is taken as the total
            // log-variance over the step. For example, 0.0025 over dt = 0.25 gives a volatility of
            // 0.1.
            double varLogFX = modelVol.Variance(timeIdx - 1, x);
            double volLogFX = Math.Sqrt(varLogFX / dt);
            LogEuler(ref x, dt, dW, integratedDrift, volLogFX, varLogFX);
        }

        /// <summary>
        /// Log-Euler discretization.
        /// </summary>
        /// <param name="x">Reduced spot.</param>
        /// <param name="dt">Time length.</param>
        /// <param name="dW">Brownian increment.</param>
        /// <param name="integratedDrift">Integrated drift of reduced spot.</param>
        /// <param name="volLogFX">Volatility of logspot.</param>
        /// <param name="varLogFX">Variance of log spot.</param>
        protected void LogEuler(ref double x, double dt, double dW, double integratedDrift, double volLogFX, double varLogFX)
        {
            double meanCorrection = 0.5 * varLogFX;
            // The -0.5 variance term keeps E[x] unchanged when integratedDrift is zero.
            x *= Math.Exp(integratedDrift - meanCorrection + volLogFX * dW);
        }

        /// <summary>
        /// Euler discretization.
        /// </summary>
        /// <param name="x">Reduced spot.</param>
        /// <param name="dt">Time length.</param>
        /// <param name="dW">Brownian increment.</param>
        /// <param name="integratedDrift">Integrated drift of reduced spot.</param>
        /// <param name="timeIdx">Grid index in grid time array.</param>
        protected void Euler(ref double x, double dt, double dW, double integratedDrift, int timeIdx)
        {
            // NormalStDev over the step is turned into an absolute per-unit-time volatility.
            // Unlike the log schemes, x can become negative here.
            double localVol = modelVol.NormalStDev(timeIdx - 1, x) / Math.Sqrt(dt);
            // Drift scales with x, but the diffusion term is absolute rather than proportional.
            x += x * integratedDrift + localVol * dW;
        }

        /// <summary>
        /// Milstein discretization.
        /// </summary>
        /// <param name="x">Reduced spot.</param>
        /// <param name="dt">Time length.</param>
        /// <param name="dW">Brownian increment.</param>
        /// <param name="integratedDrift">Integrated drift of reduced spot.</param>
        /// <param name="timeIdx">Grid index in grid time array.</param>
        protected void Milstein(ref double x, double dt, double dW, double integratedDrift, int timeIdx)
        {
            // prevRedSpot holds the start-of-step value, because x is updated before the Milstein
            // term is evaluated.
            double prevRedSpot = x;
            double sqrtdt = Math.Sqrt(dt);
            // Euler term
            double localVol = modelVol.NormalStDev(timeIdx - 1, prevRedSpot) / sqrtdt;
            x += prevRedSpot * integratedDrift + localVol * dW;
            // Milstein term
            double diffLocalVol = modelVol.DiffNormalStDev(timeIdx - 1, prevRedSpot) / sqrtdt;
            double dW2 = Math.Pow(dW, 2.0);
            // The Milstein correction 0.5 sigma sigma' (dW^2 - dt) has zero mean, so only the
            // variance of the step changes.
            double milstein = 0.5 * localVol * diffLocalVol * (dW2 - dt);
            x += milstein;
        }

        /// <summary>
        /// Milstein 1.5 discretization.
        /// </summary>
        /// <param name="x">Reduced spot.</param>
        /// <param name="dt">Time length.</param>
        /// <param name="dW">Brownian increment.</param>
        /// <param name="integratedDrift">Integrated drift of reduced spot.</param>
        /// <param name="timeIdx">Grid index in grid time array.</param>
        protected void Milstein1p5(ref double x, double dt, double dW, double integratedDrift, int timeIdx)
        {
            double prevRedSpot = x;
            double sqrtdt = Math.Sqrt(dt);
            // Euler term
            double localVol = modelVol.NormalStDev(timeIdx - 1, prevRedSpot) / sqrtdt;
            x += prevRedSpot * integratedDrift + localVol * dW;
            // Milstein term
            double diffLocalVol = modelVol.DiffNormalStDev(timeIdx - 1, prevRedSpot) / sqrtdt;
            double dW2 = Math.Pow(dW, 2.0);
            double milstein = 0.5 * localVol * diffLocalVol * (dW2 - dt);
            // Milstein 1.5 term
            double drift = integratedDrift;
            double drift2 = drift * prevRedSpot;
            // The order-1.5 terms need the start-of-step value. With zero drift only the last term
            // survives: 0.5 sigma sigma'^2 (dW^2/3 - dt) dW.
            milstein += 0.5 * (drift2 * drift + (localVol * drift + diffLocalVol * drift2) * dW + localVol * diffLocalVol * diffLocalVol * (dW2 / 3.0 - dt) * dW);
            x += milstein;
        }

        /// <summary>
        /// Log-Runge-Kutta discretization.
        /// </summary>
        /// <param name="x">Reduced spot array.</param>
        /// <param name="dt">Time length.</param>
        /// <param name="dW">Brownian increment.</param>
        /// <param name="integratedDrift">Integrated drift of reduced spot.</param>
        /// <param name="timeIdx">Grid index in grid time array.</param>
        private void LogRungeKutta(ref double x, double dt, double dW, double integratedDrift, int timeIdx)
        {
            double varLogFX = modelVol.Variance(timeIdx - 1, x);
            double volLogFX = Math.Sqrt(varLogFX / dt);
            LogRungeKutta(ref x, dt, dW, integratedDrift, volLogFX, varLogFX, timeIdx);
        }

        /// <summary>
        /// Log-Runge-Kutta discretization.
        /// </summary>
        /// <param name="x">Reduced spot array.</param>
        /// <param name="dt">Time length.</param>
        /// <param name="dW">Brownian increment.</param>
        /// <param name="integratedDrift">Integrated drift of reduced spot.</param>
        /// <param name="volLogFX">Local standard deviation of logspot process.</param>
        /// <param name="varLogFX">Local variance of logspot process.</param>
        /// <param name="timeIdx">Grid index in grid time array.</param>
        protected void LogRungeKutta(ref double x, double dt, double dW, double integratedDrift, double volLogFX, double varLogFX, int timeIdx)
        {
            // sqrt(3 dt) sets where the stage points are evaluated.
            double sqrt3dt = Math.Sqrt(3.0 * dt);
            double meanCorrection = 0.5 * varLogFX;   // -0.5 * sigmaLoc^2
            double driftLog = integratedDrift - meanCorrection;
            double volLog = volLogFX;
            double logfx = driftLog + volLog * dW;
            // The drift is re-evaluated at the Euler predictor x * exp(logfx).
            double driftY1 = integratedDrift - 0.5 * modelVol.Variance(timeIdx - 1, x * Math.Exp(logfx));
            double rLog2 = -2.0 / 3.0 * volLog * (dW + sqrt3dt);
            double sigmaRungeKutta2 = Math.Sqrt(modelVol.Variance(timeIdx - 1, x * Math.Exp(rLog2)) / dt);
            double rLog3 = 2.0 / 9.0 * volLog * (3.0 * dW + sqrt3dt);
            double sigmaRungeKutta3 = Math.Sqrt(modelVol.Variance(timeIdx - 1, x * Math.Exp(rLog3)) / dt);
            // Each stage volatility is evaluated at x times the exponential of its offset. All
            // four use the same interval index, timeIdx - 1.
            double rLog4 = (-20.0 * driftLog + 10.0 * ((sigmaRungeKutta2 - volLog) * dW - sigmaRungeKutta2 * sqrt3dt)) / 27.0;
            double sigmaRungeKutta4 = Math.Sqrt(modelVol.Variance(timeIdx - 1, x * Math.Exp(rLog4)) / dt);
            double driftY2 = 0.5 * (driftLog + driftY1);
            double sigmaY2 = (37.0 * volLog + 30.0 * sigmaRungeKutta3 - 27.0 * sigmaRungeKutta4) * dW / 40.0;
            double sigmaY3 = ((8.0 * (volLog - sigmaRungeKutta3) + sigmaRungeKutta2 - sigmaRungeKutta3)) * sqrt3dt / 16.0;
            // The update is multiplicative, so x keeps its sign.
            x *= Math.Exp(driftY2 + sigmaY2 + sigmaY3);
            return;
        }

        #endregion
    }
}
