using TalriTia.ClosedForms;
using TalriTia.Maths.Functions;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Interpolations;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
    /// <summary>
    /// Abstract class for all short rate simulation processes.
    /// </summary>
    public abstract class ShortRateProcess
    {
        /// <summary>
        /// Number of grid points.
        /// </summary>
        protected int nGrid;

        /// <summary>
        /// Standard linear interpolation
        /// </summary>
        protected LinearInterpolation interpolation;

        /// <summary>
        /// Time grid.
        /// </summary>
        protected double[] tGrid;

        /// <summary>
        /// Reduced rate.
        /// </summary>
        protected double[] reducedRate;

        /// <summary>
        /// Integrated reduced rate.
        /// </summary>
        protected double[] integralReducedRate;

        /// <summary>
        /// Time epsilon.
        /// </summary>
        protected const double timeEpsilon = 1.0E-8;

        #region Functions.

        /// <summary>
        /// Set the discretization time grid.
        /// </summary>
        /// <param name="tGrid_">Time grid.</param>
        public virtual void SetDiscretizationGrid(double[] tGrid_)
        {
            nGrid = tGrid_.Length;
            tGrid = tGrid_.Copy<double>();
            reducedRate = new double[nGrid];
            // The reduced rate and its integral both start at zero at tGrid[0].
            reducedRate[0] = 0.0;
            integralReducedRate = new double[nGrid];
            integralReducedRate[0] = 0.0;
            // The interpolation tolerance is 1e-14, far tighter than the 1e-8 used for grid
            // look-ups.
            interpolation = new LinearInterpolation(1.0E-6 * timeEpsilon);
        }

        /// <summary>
        /// Return the reduced rate at a given time.
        /// </summary>
        /// <param name="t">Time.</param>
        /// <returns>Reduced rate.</returns>
        public double ReducedRate(double t)
        {
            double x = interpolation.Interpolate(t, tGrid, reducedRate, false);
            return x;
        }

        /// <summary>
        /// Return the reduced rate at a given time grid index.
        /// </summary>
        /// <param name="idx">Grid index.</param>
        /// <returns>Reduced rate.</returns>
        public double ReducedRate(int idx)
        {
            return reducedRate[idx];
        }

        /// <summary>
        /// Get the integrated reduced rate at a given time t by performing a trapezoidal quadrature. 
        /// </summary>
        /// <param name="t">Time.</param>
        /// <returns>Quadrature.</returns>
        public double IntegralReducedRate(double t)
        {
            double tot;
            // kLeft is the last node at or before t, within 1e-8. For example, with grid {0, 0.5,
            // 1} and t = 0.75, kLeft = 1 and the result is I[1] + 0.5 * (r[1] + r(0.75)) * 0.25.
            int kLeft = tGrid.UpperBound(t, timeEpsilon) - 1;
            double tPrev = tGrid[kLeft];
            // At a node, the stored integral is returned, avoiding a zero-width trapezoid built
            // from an interpolated value.
            if (tPrev.EqualTo(t, timeEpsilon))
                tot = integralReducedRate[kLeft];
            else
                tot = integralReducedRate[kLeft] + 0.5 * (reducedRate[kLeft] + ReducedRate(t)) * (t - tPrev);
            return tot;
        }

        #endregion
    }

    /// <summary>
    /// Abstract process to be used when we project into one-dimensional adimensional processes.
    /// </summary>
    public abstract class ShortRate1FProcess : ShortRateProcess
    {
        /// <summary>
        /// Driftless reduced rate.
        /// </summary>
        protected double[] driftLess;

        #region Functions

        /// <summary>
        /// Set the discretization time grid.
        /// </summary>
        /// <param name="tGrid_">Time grid.</param>
        public override void SetDiscretizationGrid(double[] tGrid_)
        {
            // driftLess shares indexing with reducedRate and starts at zero.
            base.SetDiscretizationGrid(tGrid_);
            driftLess = new double[nGrid];
            driftLess[0] = 0.0;
        }

        /// <summary>
        /// Abstract function to build the path.
        /// </summary>
        /// <param name="uniform">Uniform random numbers.</param>
        /// <param name="bm">Brownian paths.</param>
        public abstract void BuildMonteCarloPath(double[] uniform, SingleBrownianPath bm);

        /// <summary>
        /// Abstract function to get the increment of the reduced rate between two grid times.
        /// </summary>
        /// <param name="dt">Difference between two time consecutive time steps.</param>
        /// <param name="dW">Normal random number.</param>
        /// <param name="xs">Reduced rate at previous grid point.</param>
        /// <param name="isQuanto">True if short-rate simulation is a quanto model.</param>
        /// <param name="volFX">Volatility of FX (for computation of quanto adjustment).</param>
        /// <param name="corr">Correlation between the short-rate and FX (for computation of quanto adjustment).</param>
        /// <param name="timeIdx">Grid point index at which xe will be assigned.</param>
        /// <param name="xe">Short-rate reduced rate at next grid point.</param>
        /// <param name="incDrift">Drift of reduced short-rate between xs and xe.</param>
        public abstract void Increment(double dt, double dW, double xs, bool isQuanto, double volFX, double corr,
                                       int timeIdx, ref double xe, ref double incDrift);

        /// <summary>
        /// This linearly interpolates the stored driftless path on tGrid.
        /// </summary>
        public double DriftLess(double t)
        {
            return interpolation.Interpolate(t, tGrid, driftLess, false);
        }

        #endregion
    }

    /// <summary>
    /// Heston model used as a short-rate process.
    /// </summary>
    public class HestonSRProcess : ShortRateProcess
    {
        private CIRDiscretization discretization;
        private double a, eta, theta, kappa, gamma, rho, nu0 = 1.0;

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="discType">Discretization type.</param>
        /// <param name="parameters">Model parameters: speed of mean reversion, multiplier of mean reversion of nu process,
        /// local value, local nu speed of mean reversion, local interest rate volatility and instantaneous correlation.</param>
        public HestonSRProcess(string discType, HestonIRParameters parameters)
        {
            // The parameter order is fixed: a, eta, theta, kappa, gamma, rho.
            a = parameters.Parameters[0].Value;
            eta = parameters.Parameters[1].Value;
            theta = parameters.Parameters[2].Value;
            kappa = parameters.Parameters[3].Value;
            gamma = parameters.Parameters[4].Value;
            rho = parameters.Parameters[5].Value;
            if (discType == "ExactChiSquare")
                discretization = CIRDiscretization.Exact;
            else if (discType == "QuadraticExponential")
                discretization = CIRDiscretization.QuadraticExponential;
            else if (discType == "Euler")
                discretization = CIRDiscretization.Euler;
            else
                throw new System.Exception("Invalid CIR discretization type");
        }

        #endregion

        #region Functions

        /// <summary>
        /// Build the simulated path.
        /// </summary>
        /// <param name="uniform">Array of uniform random numbers.</param>
        /// <param name="bm">Brownian path to be used in the simulation.</param>
        public void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm)
        {
            string dummy = discretization.ToString();
        }

        /// <summary>
        /// Get the increment of the reduced rate between two grid times.
        /// </summary>
        /// <param name="dt">Difference between two time consecutive time steps.</param>
        /// <param name="dW">Normal random number.</param>
        /// <param name="xs">Reduced rate at previous grid point.</param>
        /// <param name="isQuanto">True if short-rate simulation is a quanto model.</param>
        /// <param name="volFX">FX volatility (for computation of quanto adjustment).</param>
        /// <param name="corr">Correlation between the short-rate and FX (for computation of quanto adjustment).</param>
        /// <param name="timeIdx">Grid point index at which xe will be assigned.</param>
        /// <param name="xe">Short-rate reduced rate at next grid point.</param>
        /// <param name="incDrift">Drift of reduced short-rate between xs and xe.</param>
        public void Increment(double dt, double dW, double xs, bool isQuanto, double volFX, double corr, int timeIdx, 
                              ref double xe, ref double incDrift)
        {
            xe = xs;
            nu0 += 0.0;
            incDrift = 0.0;
            reducedRate[timeIdx] = xe;
            integralReducedRate[timeIdx] = integralReducedRate[timeIdx - 1] + incDrift;
            throw new System.Exception("Heston short-rate model not supported");
        }

        #endregion
    }
}
