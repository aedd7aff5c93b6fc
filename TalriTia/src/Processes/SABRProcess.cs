using System;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.RandomSequences;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
    /// <summary>
    /// Monte Carlo simulation of the SABR model.
    /// </summary>
    public class SABRProcess : StochasticVolatilityProcess
    {
        /// <summary>
        /// Fixed at construction and never changed by SetParameters.
        /// </summary>
        SABRSpotDiscretization spotDisc;
        private double alpha, beta, nu, rho;
        private double alpha2, nu2, sqrtmRho2;

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">SABR model used for the simulation.</param>
        public SABRProcess(SABRFX model)
        {
            spotDisc = SpotDiscretization(model.SpotDiscretization);
        }

        #endregion

        #region Functions
        
        /// <summary>
        /// Function to set the SABR parameters.
        /// </summary>
        /// <param name="p">Array of model parameters: (alpha, beta, nu, rho).</param>
        public override void SetParameters(double[] p)
        {
            alpha = p[0];
            beta = p[1];
            nu = p[2];
            rho = p[3];
            alpha2 = Math.Pow(alpha, 2.0);
            nu2 = Math.Pow(nu, 2.0);
            // This needs |rho| <= 1; otherwise NaN spreads through the spot.
            sqrtmRho2 = Math.Sqrt(1.0 - Math.Pow(rho, 2.0));
        }

        /// <summary>
        /// Build the simulated path. When BuildMonteCarloPath is called the whole path is built. 
        /// This is so since the values depend on the random numbers.
        /// </summary>
        /// <param name="uniform">Array of uniform random numbers.</param>
        /// <param name="bm">Brownian path to be used in the simulation</param>
        public override void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm)
        {
            // Spot and vol multiplier both start at 1, so alpha sets the volatility level.
            double x = 1.0, vol = 1.0;
            XGrid[0] = x;
            volGrid[0] = vol;

            // We must compute the volatility path first different from the other models
            // because we need it for the Euler discretization of the reduced spot, which
            // needs the values at the previous grid point
            double prevTime = 0.0;
            // Factor 1 drives the volatility; factor 0 is the spot noise independent of it.
            bm.BuildPath(uniform);
            for (int i = 1; i < nGrid; i++) 
            {
                double time = tGrid[i];
                double dt = time - prevTime;
                // The -0.5 nu^2 dt term keeps E[vol] constant. For example, nu = 0.4 and dt = 0.5
                // give -0.04.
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
                // The cap bounds the local vol for small x when beta < 1. For example, beta = 0.5
                // and x = 0.01 give 10, which is capped to 5.
                double localVol = alpha * Math.Min(Math.Pow(x, beta - 1.0), 5.0);
                // Andersen scheme: uses the volatility at time i and the one at time
                // i-1. That is, the remainder of the volatility for the expression
                // of x (multiplicative form) at time i is computed using the volatility
                // of the previous time step. We better build the volatility grid first
                // to be consistent with all the implementations
                double sigma = volGrid[i - 1] * localVol;
                double dzSigma = bm.GetIncrement(i - 1, 0);
                if (spotDisc == SABRSpotDiscretization.Euler)
                {
                    double meanCorrection = 0.5 * Math.Pow(sigma, 2.0) * dt;

                    // The spot noise is rho times the vol increment plus sqrt(1 - rho^2) times the
                    // independent factor.
                    double dztot = rho * bm.GetIncrement(i - 1, 1) + sqrtmRho2 * dzSigma;
                    x *= Math.Exp(-meanCorrection + sigma * dztot);
                }
                else if (spotDisc == SABRSpotDiscretization.Andersen)
                {
                    double sigmai1 = volGrid[i] * localVol;
                    double averVar = 0.5 * (Math.Pow(sigma, 2.0) + Math.Pow(sigmai1, 2.0)) * dt;
                    double meanCorrection = 0.5 * averVar;

                    // (sigmai1 - sigma) / nu stands for the integral of sigma dW1. There is no
                    // zero-nu guard here, so nu = 0 makes this division undefined.
                    double rdztot = (sigmai1 - sigma) / nu;
                    double rembVol = Math.Sqrt(averVar / dt);
                    x *= Math.Exp(-meanCorrection + rdztot * rho + rembVol * sqrtmRho2 * dzSigma);
                }
                else
                    throw new Exception("Unknown discretization scheme in SABR");
                XGrid[i] = x;

                prevTime = time;
            }
        }

        /// <summary>
        /// Simple get for the spot discretization scheme.
        /// </summary>
        /// <param name="type">String for the discretization scheme.</param>
        /// <returns>Discretization scheme.</returns>
        private SABRSpotDiscretization SpotDiscretization(string type)
        {
            // Matching is exact and case-sensitive.
            switch (type)
            {
                case "Euler":
                    return SABRSpotDiscretization.Euler;
                case "Andersen":
                    return SABRSpotDiscretization.Andersen;
                default:
                    throw new Exception("Unknown spot discretization scheme in SABR model");
            }
        }

        #endregion

    }
}
