using System;
using TalriTia.ClosedForms;
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
    /// <summary>
    /// Simple Euler discretization of the Hull-White one-factor model.
    /// </summary>
    public class HW1FProcess : ShortRate1FProcess
    {
        private HWVolatility modelVol;
        private double[] E;
        private double[] incrementVol;
        private double[] convexity;
        private double[] sigmaTildaIntInc;
        /// <summary>
        /// The quanto integrals depend on the grid, so they are reset whenever the grid changes.
        /// </summary>
        private bool quantoSet = false;

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="modelVol_">HW model volatility.</param>
        public HW1FProcess(HWVolatility modelVol_)
        {
            modelVol = modelVol_;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Set the discretization time grid and compute Hull-White functions.
        /// </summary>
        /// <param name="tGrid_">Time grid.</param>
        public override void SetDiscretizationGrid(double[] tGrid_)
        {
            base.SetDiscretizationGrid(tGrid_);
            E = new double[nGrid];
            E[0] = 1.0;
            incrementVol = new double[nGrid];
            incrementVol[0] = 0.0;
            convexity = new double[nGrid];
            convexity[0] = 0.0;
            // Computation of E, incrementVol and convexity to save computations.
            // incrementVol is marked this way because it contains sqrt(varRate/dt), which can be used as the standard deviation of r. That is, Xt = convexity + X_{t-1} * A_{t} + incrementVol * Z
            for (int i = 1; i < nGrid; i++)
            {
                double tPrev = tGrid[i - 1];
                double t = tGrid[i];
                E[i] = modelVol.E(t);
                // incrementVol times a Brownian increment of variance dt reproduces the step
                // variance. For example, VarRate 1e-4 over dt = 0.25 gives incrementVol 0.02 and a
                // step std of 0.02 * 0.5 = 0.01.
                incrementVol[i] = Math.Sqrt(modelVol.VarRate(tPrev, t) / (t - tPrev));
                convexity[i] = modelVol.Convexity(t);
            }
            // Forces QuantoCorrection to rebuild its table for the new grid.
            quantoSet = false;
        }

        /// <summary>
        /// Build the whole path of the reduced spot.
        /// </summary>
        /// <param name="uniform">Uniform random numbers.</param>
        /// <param name="bm">Brownian paths.</param>
        public override void BuildMonteCarloPath(double[] uniform, SingleBrownianPath bm)
        {
            double driftLess = 0.0, prevDriftLess, timeEval, prevTime = 0.0;
            double E1 = 1.0, E2;
            bm.BuildPath(uniform);
            for (int i = 1; i < nGrid; i++)
            {
                timeEval = tGrid[i];
                // This is the previous reduced rate, used as the left point of the trapezoid.
                prevDriftLess = reducedRate[i - 1];
                E2 = E[i];
                // The ratio E1/E2 carries the driftless state from one node's scaling to the next.
                driftLess *= E1 / E2;
                driftLess += incrementVol[i] * bm.GetIncrement(i - 1);
                // The reduced rate is the driftless state plus the convexity at the node.
                reducedRate[i] = driftLess + convexity[i];
                integralReducedRate[i] = integralReducedRate[i - 1] + 
                                         0.5 * (prevDriftLess + reducedRate[i]) * (timeEval - prevTime);
                // The driftless state is stored multiplied by E2.
                this.driftLess[i] = driftLess * E2;
                prevTime = timeEval;
                E1 = E2;
            }
        }

        /// <summary>
        /// Get the increment of the reduced rate between two grid times.
        /// </summary>
        /// <param name="dt">Difference between two time consecutive time steps.</param>
        /// <param name="dW">Normal random number.</param>
        /// <param name="xs">Reduced rate at previous grid point.</param>
        /// <param name="isQuanto">True if short-rate simulation is a quanto model.</param>
        /// <param name="volFX">Volatility of FX, needed in quanto correction.</param>
        /// <param name="corr">Correlation between the short-rate and FX, needed in quanto correction.</param>
        /// <param name="timeIdx">Grid point index at which xe will be assigned.</param>
        /// <param name="xe">Short-rate reduced rate at next grid point.</param>
        /// <param name="incDrift">Drift of reduced short-rate between xs and xe.</param>
        public override void Increment(double dt, double dW, double xs, bool isQuanto, double volFX, double corr,
                                       int timeIdx, ref double xe, ref double incDrift)
        {
            // The convexity is removed to recover the driftless state at the previous node.
            double driftLess = xs - convexity[timeIdx - 1];
            double E1 = E[timeIdx - 1], E2 = E[timeIdx];
            driftLess *= E1 / E2;
            driftLess += incrementVol[timeIdx] * dW;
            xe = driftLess + convexity[timeIdx];
            if (isQuanto)   // Include the quanto correction
                xe -= volFX * corr * QuantoCorrection(timeIdx) / E2;
            // Trapezoid rule on the step, using the quanto-adjusted end value.
            incDrift = 0.5 * (xs + xe) * dt;

            reducedRate[timeIdx] = xe;
            integralReducedRate[timeIdx] = integralReducedRate[timeIdx - 1] + incDrift;
            this.driftLess[timeIdx] = driftLess * E2;
        }

        /// <summary>
        /// Compute the quanto correction for a particular grid point time. The
        /// quanto correction has been precomputed for all the grid points, but
        /// only if it is needed. Flag quantoSet indicates whether the values
        /// have been already precomputed or not.
        /// </summary>
        /// <param name="timeIdx">Grid index in time.</param>
        /// <returns>Value of the quanto correction.</returns>
        private double QuantoCorrection(int timeIdx)
        {
            double sigmaTildaInt = 0.0;
            // The table is built on first use after each grid change and then only read.
            if(quantoSet)   // Just retrieve the correction
                sigmaTildaInt = sigmaTildaIntInc[timeIdx];
            else     // Precompute the quanto correction and retrieve it
            {
                sigmaTildaIntInc = new double[nGrid];
                sigmaTildaIntInc[0] = 0.0;
                for (int i = 1; i < nGrid; i++)
                {
                    double tPrev = tGrid[i - 1];
                    double t = tGrid[i];
                    sigmaTildaIntInc[i] = modelVol.SigmaTildaIntInc(tPrev, t);
                    quantoSet = true;
                }
                sigmaTildaInt = sigmaTildaIntInc[timeIdx];
            }
            return sigmaTildaInt;
        }

        #endregion
    }
    
    /// <summary>
    /// Discretization of the CIR one-factor short-rate model.
    /// </summary>
    public class CIR1FProcess : ShortRate1FProcess
    {
        private double a, theta, sigma, x0, sigma2, dof;
        private SquareRootProcess sqp;
        private double[] f;

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="discType">Discretization scheme type.</param>
        /// <param name="modelVol">CIR model volatility, providing speed of mean reversion, equilibrium level,
        /// volatility and value at time zero.</param>
        public CIR1FProcess(string discType, CIRVolatility modelVol)
        {
            this.a = modelVol.A();
            this.theta = modelVol.Theta();
            this.sigma = modelVol.Sigma();
            this.x0 = modelVol.X0();
            sigma2 = sigma * sigma;
            dof = (4.0 * a * theta) / (sigma2);
            // The stepper is chosen by name and receives theta, a and sigma in that order.
            sqp = SquareRootProcessFactory.Get(discType);
            sqp.SetParameters(theta, a, sigma);
        }

        #endregion

        #region Functions

        public override void SetDiscretizationGrid(double[] tGrid_)
        {
            base.SetDiscretizationGrid(tGrid_);
            f = new double[nGrid];
            for (int i = 0; i < nGrid; i++)
                f[i] = CIRppFormulas.F(tGrid[i], a, theta, sigma, x0);
        }

        /// <summary>
        /// Build the whole path of the reduced spot.
        /// </summary>
        /// <param name="uniform">Uniform random numbers.</param>
        /// <param name="bm">Brownian paths.</param>
        public override void BuildMonteCarloPath(double[] uniform, SingleBrownianPath bm)
        {
            // prevReducedRate carries the CIR state itself, starting at x0, not the reduced rate.
            double prevTime = 0.0, prevReducedRate = x0, prevDriftLess = 0.0;
            double timeEval, dt, dW;
            bm.BuildPath(uniform);
            for (int i = 1; i < nGrid; i++)
            {
                timeEval = tGrid[i];
                dt = timeEval - prevTime;
                dW = bm.GetIncrement(i - 1);
                // This is the previous reduced rate, used as the left point of the trapezoid.
                prevDriftLess = reducedRate[i - 1];

                prevReducedRate = sqp.DiscretizeStep(prevReducedRate, dt, dW);
                reducedRate[i] = prevReducedRate - f[i];
                integralReducedRate[i] = integralReducedRate[i - 1] + 
                                         0.5 * (prevDriftLess + reducedRate[i]) * dt;

                prevTime = timeEval;
            }
        }

        /// <summary>
        /// Get the increment of the reduced rate between two grid times.
        /// </summary>
        /// <param name="dt">Difference between two time consecutive time steps.</param>
        /// <param name="dW">Normal random number.</param>
        /// <param name="xs">Reduced rate at previous grid point.</param>
        /// <param name="isQuanto">True if short-rate simulation is a quanto model.</param>
        /// <param name="volFX">Volatility of FX, needed in quanto correction.</param>
        /// <param name="corr">Correlation between the short-rate and FX, needed in quanto correction.</param>
        /// <param name="timeIdx">Grid point index at which xe will be assigned.</param>
        /// <param name="xe">Short-rate reduced rate at next grid point.</param>
        /// <param name="incDrift">Drift of reduced short-rate between xs and xe.</param>
        public override void Increment(double dt, double dW, double xs, bool isQuanto, double volFX, double corr, 
                                       int timeIdx, ref double xe, ref double incDrift)
        {
            // f is added back to recover the CIR state, then floored at zero before the square
            // roots below.
            double prevReducedRate = xs + f[timeIdx - 1];
            prevReducedRate = Math.Max(prevReducedRate, 0.0);  // For avoiding negative square roots.
            double prevCIR = prevReducedRate;
            double E = Math.Exp(-a * dt);
            // EE is the conditional mean of the state after dt, and u its variance divided by
            // EE^2. For example, a = 0.5, theta = x = 0.04, sigma = 0.2 and dt = 0.25 give EE =
            // 0.04 and u ≈ 0.22, which takes the quadratic branch.
            double EE = theta + (prevReducedRate - theta) * E;
            double u = (sigma2 / a) * (1.0 - E) * (prevReducedRate * E + (0.5 * theta) * (1.0 - E)) / (EE * EE);
            const double uplim = 1.5;
            if (u < uplim)
            {
                E = 2.0 / u;
                // z is the squared shift b^2 and m = EE / (1 + b^2). The sample is m (b + Z)^2
                // with Z = dW / sqrt(dt).
                double z = E - 1.0 + Math.Sqrt(E) * Math.Sqrt(E - 1.0);
                double MM = Math.Sqrt(z);
                double m = EE / (1.0 + z);
                prevReducedRate = MM + dW / Math.Sqrt(dt);
                prevReducedRate = m * prevReducedRate * prevReducedRate;
            }
            else
            {
                // z and w are the mass and rate of the exponential-tail sampler. The uniform comes
                // from the same normal increment.
                double z = (u - 1.0) / (u + 1.0);
                double w = (1.0 - z) / EE;
                double U = NormalFunction.Cumulative(dW / Math.Sqrt(dt));
                prevReducedRate = U <= z ? 0.0 : -Math.Log((1.0 - U) / (1.0 - z)) / w;
            }
            xe = prevReducedRate - f[timeIdx];
            if (isQuanto)   // Include the quanto correction
                xe -= sigma * Math.Sqrt(prevCIR) * dt * volFX * corr;
            incDrift = 0.5 * (xs + xe) * dt;
            reducedRate[timeIdx] = xe;
            integralReducedRate[timeIdx] = integralReducedRate[timeIdx - 1] + incDrift;
        }
        
        #endregion
    }
}
