using System;
using System.Linq;
using TalriTia.Valuation;
using TalriTia.Maths;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Functions;

namespace TalriTia.Processes
{
    /// <summary>
    /// Simulation of the generic FX model.
    /// </summary>
    public class GenericProcess
    {
        /// <summary>
        /// Spot discretization scheme.
        /// </summary>
        private GenericSpotDiscretization spotDisc;
        /// <summary>
        /// Number of time grid points.
        /// </summary>
        private int nGrid;
        /// <summary>
        /// Time grid.
        /// </summary>
        private double[] tGrid;
        /// <summary>
        /// Reduced spot, i.e., forward divided by initial forward.
        /// </summary>
        private double[] XGrid;
        /// <summary>
        /// Volatility.
        /// </summary>
        private double[] volGrid;
        /// <summary>
        /// State of dimension 2, containing the reduced spot and the volatility at a specific time point. 
        /// </summary>
        private double[] stateVariables;
        /// <summary>
        /// Model parameters.
        /// </summary>
        private double[] alphaGrid, betaGrid, nuGrid, rhoGrid, lambdaGrid, J0Grid, JVolGrid;
        /// <summary>
        /// Some register.
        /// </summary>
        private double[] alpha2Grid, nu2Grid, sqrtmRho2Grid, JAmpGrid;
        /// <summary>
        /// Flag to indicate whether the jump should be simulated or not. Jumps are 
        /// considered inactive when both J0 and JVol are zero.
        /// </summary>
        private bool[] useJumpsGrid;
        /// <summary>
        /// Flag to indicate whether the volatility is constant or not. The volatility is 
        /// defined constant when the volatility of volatility is zero.
        /// </summary>
        private bool[] useStoVolGrid;
        /// <summary>
        /// Model time nodes and their parameter sets, stored by reference. SetDiscretizationGrid
        /// reads both, so SetParameters must be called before it.
        /// </summary>
        private double[] modTimeGrid;
        private GenericParameters[] modParameters;
        /// <summary>
        /// Drives only the jump counts and jump sizes, separate from the Brownian uniforms. It is
        /// created with fixed arguments in SetDiscretizationGrid and keeps advancing across paths
        /// until the grid is set again.
        /// </summary>
        private MersenneTwister prng;

        #region Constructor

        /// <summary>
        /// Constructor of the process.
        /// </summary>
        /// <param name="model">FX generic model used for the simulation.</param>
        public GenericProcess(GenericFX model)
        {
            spotDisc = SpotDiscretization(model.SpotDiscretization);
        }

        #endregion

        /// <summary>
        /// Function to set the modelling time grid and the model parameters at each of the grid points.
        /// </summary>
        /// <param name="modTimeGrid_">Time grid used for the model parameters.</param>
        /// <param name="p_">Model parameters at each of the grid points.</param>
        public void SetParameters(double[] modTimeGrid_, GenericParameters[] p_)
        {
            modTimeGrid = modTimeGrid_;
            modParameters = p_;
        }

        /// <summary>
        /// Function to set the discretization time grid used in the MC simulation.
        /// </summary>
        /// <param name="tGrid_">Time grid used in the MC simulation.</param>
        public void SetDiscretizationGrid(double[] tGrid_)
        {
            // The process state assumes tGrid[0] is time zero, because both loops in
            // BuildMonteCarloPath start prevTime at 0.0.
            nGrid = tGrid_.Length;
            tGrid = tGrid_.Copy<double>();
            XGrid = new double[nGrid];
            volGrid = new double[nGrid];
            stateVariables = new double[2];
            prng = new MersenneTwister(1, 1, 10000);

            // The per-step arrays have nGrid - 1 entries. Entry i holds the parameters used on the
            // step from tGrid[i] to tGrid[i+1].
            alphaGrid = new double[nGrid- 1];
            betaGrid = new double[nGrid - 1];
            nuGrid = new double[nGrid - 1];
            rhoGrid = new double[nGrid - 1];
            lambdaGrid = new double[nGrid - 1];
            J0Grid = new double[nGrid - 1];
            JVolGrid = new double[nGrid - 1];
            alpha2Grid = new double[nGrid - 1];
            nu2Grid = new double[nGrid - 1];
            sqrtmRho2Grid = new double[nGrid - 1];
            JAmpGrid = new double[nGrid - 1];
            useJumpsGrid = new bool[nGrid - 1];
            useStoVolGrid = new bool[nGrid - 1];
            double tol = 1.0E-8;
            for(int i = 0; i < nGrid - 1; i++)
            {
                // Each step takes the last model node at or before its start time, within 1e-8.
                // modTimeGrid must therefore start no later than tGrid[0].
                int idx = modTimeGrid.UpperBound(tGrid[i], tol) - 1;
                // The parameter order is fixed as alpha, beta, nu, rho, lambda, J0, JVol, so at
                // least seven values are expected.
                double[] p = modParameters[idx].Parameters.Select(x => x.Value).ToArray();
                alphaGrid[i] = p[0];
                betaGrid[i] = p[1];
                nuGrid[i] = p[2];
                rhoGrid[i] = p[3];
                lambdaGrid[i] = p[4];
                J0Grid[i] = p[5];
                JVolGrid[i] = p[6];
                alpha2Grid[i] = Math.Pow(alphaGrid[i], 2.0);
                nu2Grid[i] = Math.Pow(nuGrid[i], 2.0);
                // This needs |rho| <= 1; otherwise the square root gives NaN and the NaN spreads
                // through the spot path.
                sqrtmRho2Grid[i] = Math.Sqrt(1.0 - Math.Pow(rhoGrid[i], 2.0));
                // JAmp is E[exp(J)] - 1 for J ~ N(J0, JVol^2). For example, J0 = -0.1 and JVol =
                // 0.2 give exp(-0.08) - 1 ≈ -0.0769.
                JAmpGrid[i] = Math.Exp(J0Grid[i] + 0.5 * Math.Pow(JVolGrid[i], 2.0)) - 1.0;
                
                double tolPar = 1.0E-8;
                // When nu is within 1e-8 of zero, the step takes the constant-vol branch. This
                // also keeps the Andersen division by nu away from zero.
                useStoVolGrid[i] = (!nuGrid[i].EqualTo(0.0, tolPar));
                // Jumps are switched off only when J0 and JVol are both zero. With lambda = 0
                // alone, the step still draws from Poisson(0).
                if (J0Grid[i].EqualTo(0.0, tolPar) && JVolGrid[i].EqualTo(0.0, tolPar))
                    useJumpsGrid[i] = false;
                else
                    useJumpsGrid[i] = true;
            }
        }
        
        /// <summary>
        /// Build the simulated path. When BuildMonteCarloPath is called the whole path is built. 
        /// This is so since the values depend on the random numbers.
        /// </summary>
        /// <param name="uniform">Array of uniform random numbers.</param>
        /// <param name="bm">Brownian path to be used in the simulation</param>
        public void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm)
        {
            // Reduced spot and volatility multiplier both start at 1, so alpha carries the
            // volatility level.
            double x = 1.0, vol = 1.0;
            XGrid[0] = x;
            volGrid[0] = vol;

            // We must compute the volatility path first different from the other models
            // because we need it for the Euler discretization of the reduced spot, which
            // needs the values at the previous grid point
            double prevTime = 0.0;
            // Brownian factor 1 drives the volatility, and factor 0 drives the spot noise that is
            // independent of it.
            bm.BuildPath(uniform);
            for (int i = 1; i < nGrid; i++)
            {
                double time = tGrid[i];
                double dt = time - prevTime;
                double nu = nuGrid[i - 1], nu2 = nu2Grid[i - 1];
                // This is an exact lognormal step: the -0.5 nu^2 dt term keeps E[vol] constant.
                // For example, nu = 0.5 and dt = 0.25 give -0.03125.
                vol *= Math.Exp(-0.5 * nu2 * dt + nu * bm.GetIncrement(i - 1, 1));
                volGrid[i] = vol;

                prevTime = time;
            }
            // Reduced spot to be computed last because needs também the volatility
            prevTime = 0.0;
            for (int i = 1; i < nGrid; i++)
            {
                double time = tGrid[i];
                double dt = time - prevTime;
                double jumpsPart = 0.0;
                if (useJumpsGrid[i - 1])
                {
                    double ell = lambdaGrid[i - 1] * dt;
                    // The compensator makes E[exp(jumpsPart)] = 1, so jumps do not move the
                    // forward. For example, lambda = 2, dt = 0.5 and JAmp = -0.0769 give +0.0769.
                    double meanCorrection = -ell * JAmpGrid[i - 1];
                    PoissonDistribution poisson = new PoissonDistribution(ell);
                    // Draw order is fixed: one uniform for the jump count, then one per jump.
                    // Changing it changes every later path.
                    int jumpers = poisson.CumulativeInverse(prng.NextReal());
                    double J0 = J0Grid[i - 1], JVol = JVolGrid[i - 1];
                    double jump = 0;
                    for (int j = 0; j < jumpers; j++)
                    {
                        double U = prng.NextReal();
                        jump += J0 + JVol * NormalFunction.CumulativeInverse(U);
                    }
                    jumpsPart = meanCorrection + jump;
                }
                double alpha = alphaGrid[i - 1], alpha2 = alpha2Grid[i - 1];
                double dzSigma = bm.GetIncrement(i - 1, 0);
                if (useStoVolGrid[i - 1])
                {
                    // Sto vol
                    double rho = rhoGrid[i - 1], sqrtmRho2 = sqrtmRho2Grid[i - 1];
                    double beta = betaGrid[i - 1];
                    // Capping x^(beta-1) at 5 bounds the local vol for small x when beta < 1. For
                    // example, beta = 0.5 and x = 0.01 give 10, which is capped to 5.
                    double localVol = alpha * Math.Min(Math.Pow(x, beta - 1.0), 5.0);
                    // Andersen scheme: uses the volatility at time i and the one at time
                    // i-1. That is, the remainder of the volatility for the expression
                    // of x (multiplicative form) at time i is computed using the volatility
                    // of the previous time step. We better build the volatility grid first
                    // to be consistent with all the implementations
                    double sigma = volGrid[i - 1] * localVol;
                    if(spotDisc == GenericSpotDiscretization.Euler)
                    {
                        double meanCorrection = 0.5 * Math.Pow(sigma, 2.0) * dt;
                        // The spot noise is rho times the vol increment plus sqrt(1 - rho^2) times
                        // the independent factor.
                        double dztot = rho * bm.GetIncrement(i - 1, 1) + sqrtmRho2 * dzSigma;
                        x *= Math.Exp(-meanCorrection + sigma * dztot + jumpsPart);
                    }
                    else if(spotDisc == GenericSpotDiscretization.Andersen)
                    {
                        double nuT = nuGrid[i - 1];
                        double sigmai1 = volGrid[i] * localVol;
                        double averVar = 0.5 * (Math.Pow(sigma, 2.0) + Math.Pow(sigmai1, 2.0)) * dt;
                        double meanCorrection = 0.5 * averVar;
                        // With d vol = nu vol dW1, the integral of sigma dW1 equals (sigmai1 -
                        // sigma) / nu. The vol path is reused here instead of a fresh draw, and nu
                        // is nonzero on this branch.
                        double rdztot = (sigmai1 - sigma) / nuT;
                        // The volatility comes from the trapezoid average of the start and end
                        // variances over the step.
                        double rembVol = Math.Sqrt(averVar / dt);
                        x *= Math.Exp(-meanCorrection + rdztot * rho + rembVol * sqrtmRho2 * dzSigma + jumpsPart);
                    }
                    else
                        throw new Exception("Unknown discretization scheme in Generic FX model");
                }
                else
                {
                    // Constant vol
                    double meanCorrection = 0.5 * alpha2 * dt;
                    // The volatility multiplier is not applied on this branch; only alpha scales
                    // the noise.
                    x *= Math.Exp(-meanCorrection + alpha * dzSigma + jumpsPart);
                }
                XGrid[i] = x;
                prevTime = time;
            }
        }

        /// <summary>
        /// Function to retrieve the state of the process at a certain grid time
        /// </summary>
        /// <param name="idx">Grid index.</param>
        /// <returns>The state of the process at a grid point, ordered as (x,v).</returns>
        public double[] StateVariables(int idx)
        {
            // The same array instance is returned on every call, so callers must copy it before
            // the next call.
            stateVariables[0] = XGrid[idx];
            stateVariables[1] = volGrid[idx];
            return stateVariables;
        }

        /// <summary>
        /// Simple get for the spot discretization scheme.
        /// </summary>
        /// <param name="type">String for the discretization scheme.</param>
        /// <returns>Discretization scheme.</returns>
        private GenericSpotDiscretization SpotDiscretization(string type)
        {
            // Matching is exact and case-sensitive.
            switch (type)
            {
                case "Euler":
                    return GenericSpotDiscretization.Euler;
                case "Andersen":
                    return GenericSpotDiscretization.Andersen;
                default:
                    throw new System.Exception("Unknown spot discretization scheme in Generic FX model");
            }
        }
    }
}
