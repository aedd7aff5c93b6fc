/*
 * Builds Monte Carlo objective functions for fitting a stochastic-volatility jump-diffusion FX
 * model one maturity at a time. Set prices every market option with the Black formula, and
 * SetMaturity points the working buffers at one maturity and its time-step range. Value evolves
 * each path's stored state (X, sigma) over that range and returns weighted squared price errors.
 * After a fit, OptimumStateVariables advances the stored state with the chosen parameters, so the
 * next maturity starts where this one ended. SetJumpUniforms must be called before any evolution,
 * and subclasses decide which parameters are free.
 */
using System;
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Functions;
using TalriTia.Processes;
using TalriTia.Maths;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Abstract objective function for FX optimization
    /// </summary>
    public abstract class GenericFXObjective : Function
    {
        // Indexing by [mtyIdx]
        private double[][][] bmInc;
        /// <summary>
        /// fullTimeGrid must contain 0 and every maturity within 1e-8, and maturities must
        /// increase, or SetMaturity throws.
        /// </summary>
        private double[] maturities, forwards, fullTimeGrid;
        /// <summary>
        /// stateVariables is indexed [mcIdx][0] for X, the spot as a multiple of the forward, and
        /// [mcIdx][1] for sigma. Both evolution methods update this array in place.
        /// </summary>
        protected double[][] strikeMatrix, mktPriceMatrix, weightMatrix, stateVariables;
        private bool[][] areCallMatrix;
        /// <summary>
        /// Per maturity: the ATM strike column, and the number of paths used in Value.
        /// </summary>
        private int[] atmIdxs, nLocalMC;

        /// <summary>
        /// Forward of the maturity selected by SetMaturity; simulated prices are fwd * X.
        /// </summary>
        protected double fwd;
        /// <summary>
        /// nMC held as a double so payoff sums divide without integer conversion at each option.
        /// </summary>
        protected double dMC;

        // The buffers are time, strike
        private double[] timeStepGrid;
        /// <summary>
        /// These alias the rows of the matrices for the current maturity. SetMaturity reassigns the
        /// references; it does not copy.
        /// </summary>
        protected double[] strikes, mktPrices, weights;

        protected bool[] areCalls;
        /// <summary>
        /// timeOffset is the grid index of the previous maturity (or of time 0). It is added to
        /// step indices when reading bmInc and jumpUniforms.
        /// </summary>
        protected int atmIdx, nMC, nTimeSteps, nOptions, timeOffset;
        /// <summary>
        /// sqrtmRho2 holds sqrt(1 - rho^2). alpha2, nu2 and half_nu2 cache squares so each step
        /// avoids Math.Pow.
        /// </summary>
        protected double alpha, beta, nu, rho, sqrtmRho2, alpha2, nu2, half_nu2;

        // These two are to decide if some piece of the dynamics need to be tweaked off
        private bool useJumps, useStoVol;
        /// <summary>
        /// JAmp is exp(J0 + JVol^2/2) - 1, the mean proportional size of one lognormal jump.
        /// </summary>
        protected double poissonMean, J0, JVol, JAmp;

        // Indexing by [mcIdx][time][jumpIdx]
        private double[][][] jumpUniforms;

        /// <summary>
        ///
        /// </summary>
        /// <param name="maturities_"></param>
        /// <param name="forwards_"></param>
        /// <param name="strikes_"></param>
        /// <param name="vols"></param>
        /// <param name="atmIdxs_"></param>
        /// <param name="nLocalMC_"></param>
        /// <param name="stateVariables_"></param>
        /// <param name="bmInc_"></param>
        /// <param name="fullTimeGrid_"></param>
        public void Set(double[] maturities_, double[] forwards_, double[][] strikes_, double[][] vols,
                        int[] atmIdxs_, int[] nLocalMC_,
                        double[][] stateVariables_, double[][][] bmInc_, double[] fullTimeGrid_)
        {
            // State variables for initialization
            stateVariables = stateVariables_;

            // Brownian motion increments
            bmInc = bmInc_;

            // Time grid
            fullTimeGrid = fullTimeGrid_;

            // Volatility smile
            atmIdxs = atmIdxs_;

            // Number of paths
            nLocalMC = nLocalMC_;

            maturities = maturities_;
            forwards = forwards_;
            strikeMatrix = strikes_;

            // Every row must have the same count as maturities, forwards and atmIdxs; the loop
            // indexes all of them by mIdx.
            int nmax = maturities.Length;
            mktPriceMatrix = new double[nmax][];
            weightMatrix = new double[nmax][];
            areCallMatrix = new bool[nmax][];

            for (int mIdx = 0; mIdx < nmax; mIdx++)
            {
                int nOptions_ = strikeMatrix[mIdx].Length;
                mktPriceMatrix[mIdx] = new double[nOptions_];
                weightMatrix[mIdx] = new double[nOptions_];
                // All flags are false, so every option is priced as a put, both here and in the
                // simulated payoffs.
                areCallMatrix[mIdx] = new bool[nOptions_].Set(false);

                double forward = forwards[mIdx];
                double sqrtT = Math.Sqrt(maturities[mIdx]);

                for (int kIdx = 0; kIdx < nOptions_; kIdx++)
                {
                    // Black is given total deviation vol * sqrt(T). For example, vol 0.10 and T =
                    // 4 give 0.20.
                    mktPriceMatrix[mIdx][kIdx] = BlackFormula.Price(forward, strikeMatrix[mIdx][kIdx],
                        vols[mIdx][kIdx] * sqrtT, areCallMatrix[mIdx][kIdx]);
                    // Weights start at 1, so each option counts equally in the multi-option error.
                    weightMatrix[mIdx][kIdx] = 1.0;
                }
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="mtyIdx"></param>
        public void SetMaturity(int mtyIdx)
        {
            fwd = forwards[mtyIdx];
            strikes = strikeMatrix[mtyIdx];
            nOptions = strikes.Length;
            areCalls = areCallMatrix[mtyIdx];
            mktPrices = mktPriceMatrix[mtyIdx];
            weights = weightMatrix[mtyIdx];
            atmIdx = atmIdxs[mtyIdx];
            nMC = nLocalMC[mtyIdx];
            dMC = nMC;

            int lowerTimeIdx, upperTimeIdx;

            double tol = 1.0e-8;
            // Locates the start and end of this maturity on the full grid. For grid {0, 0.25, 0.5,
            // 0.75, 1} and maturities {0.5, 1}, mtyIdx 1 gives lower 2 and upper 4. That yields
            // nTimeSteps 2, timeOffset 2 and steps {0.25, 0.25}.
            bool check1 = fullTimeGrid.Contains(mtyIdx == 0 ? 0.0 : maturities[mtyIdx - 1], out lowerTimeIdx, tol);
            bool check2 = fullTimeGrid.Contains(maturities[mtyIdx], out upperTimeIdx, tol);

            // Both times must be present and the end must lie strictly after the start.
            if (!check1 || !check2 || upperTimeIdx <= lowerTimeIdx)
            {
                throw new Exception("Error in time grid construction for SABR calibration");
            }

            nTimeSteps = upperTimeIdx - lowerTimeIdx;
            timeOffset = lowerTimeIdx;
            timeStepGrid = new double[nTimeSteps];

            for (int idx = 0; idx < nTimeSteps; idx++)
            {
                // Each step width is the gap between consecutive grid times inside this maturity's
                // range.
                timeStepGrid[idx] = fullTimeGrid[timeOffset + idx + 1] - fullTimeGrid[timeOffset + idx];
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="ju"></param>
        public void SetJumpUniforms(double[][][] ju)
        {
            jumpUniforms = ju;
        }

        public double EvolveStateVariables(int mcIdx, double X, double sigma, out double newSigma)
        {
            // inc[step] holds two increments: [0] drives the spot and [1] drives sigma. The drift
            // terms below offset their variance only if each increment has variance equal to its
            // timeStep.
            double[][] inc = bmInc[mcIdx];
            double[][] jump = jumpUniforms[mcIdx];

            // Monte Carlo for this timestep
            for (int idxTime = 0; idxTime < nTimeSteps; idxTime++)
            {
                double w1 = inc[timeOffset + idxTime][0];
                double w2 = inc[timeOffset + idxTime][1];
                double timeStep = timeStepGrid[idxTime];

                // Jump part described by a compound Poisson process
                double jumpDrift = 0.0;

                if (useJumps)
                {
                    // Poisson part
                    double jumpDriftComp = -poissonMean * JAmp * timeStep;

                    double dlogJump = 0.0;

                    // The number of jumps in a step is the length of that step's uniform array.
                    // Each uniform becomes a log-jump J0 + JVol * z, with z its inverse-normal
                    // value.
                    for (int i = 0; i < jump[timeOffset + idxTime].Length; i++)
                    {
                        dlogJump += J0 + JVol * NormalFunction.CumulativeInverse(jump[timeOffset + idxTime][i]);
                    }

                    jumpDrift = jumpDriftComp + dlogJump;
                }

                if (useStoVol)
                {
                    // Effective volatility alpha * X^(beta-1) is capped at 5 times alpha. For
                    // example, X = 0.01 and beta = 0.5 give X^(-0.5) = 10, which is capped to 5.
                    double evolPow = alpha * Math.Min(Math.Pow(X, beta - 1.0), 5.0);
                    double sigEvol = sigma * evolPow;
                    // sigma moves lognormally with vol nu. The -nu^2/2 * dt drift keeps its mean
                    // unchanged.
                    sigma *= Math.Exp(-half_nu2 * timeStep + nu * w2);

                    // This product uses sigma after the update. var is the trapezoid of the start
                    // and end effective variances times dt.
                    double oldSigEvol = sigma * evolPow;
                    double var = 0.5 * (Math.Pow(sigEvol, 2.0) + Math.Pow(oldSigEvol, 2.0)) * timeStep;
                    // R is half that variance, the drift that offsets the diffusion term.
                    double R = 0.5 * var;

                    // (end - start) / nu stands in for the part of the spot shock driven by w2 and
                    // is weighted by rho. The rest of the shock uses w1 scaled by sqrt(1 - rho^2).
                    double expCorr = (oldSigEvol - sigEvol) / nu;
                    double sqrtQ = Math.Sqrt(var / timeStep);

                    X = X * Math.Exp(-R + expCorr * rho + sqrtQ * sqrtmRho2 * w1 + jumpDrift);
                }
                else
                {
                    // Without stochastic volatility the step is a plain lognormal move with vol
                    // alpha; beta and sigma play no part.
                    X = X * Math.Exp(-0.5 * alpha2 * timeStep + alpha * w1 + jumpDrift);
                }
            }

            // In the branch without stochastic volatility, sigma comes back unchanged.
            newSigma = sigma;

            return X;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="parameters"></param>
        public void SetParameters(double[] parameters)
        {
            // The full vector order is alpha, beta, nu, rho (indices 0-3), then Poisson mean, J0
            // and JVol (indices 4-6).
            alpha = parameters[0];
            beta = parameters[1];
            nu = parameters[2];
            rho = parameters[3];
            alpha2 = Math.Pow(alpha, 2.0);
            nu2 = Math.Pow(nu, 2.0);
            half_nu2 = 0.5 * nu2;
            sqrtmRho2 = Math.Sqrt(1.0 - Math.Pow(rho, 2.0));

            poissonMean = parameters[4];
            J0 = parameters[5];
            JVol = parameters[6];
            JAmp = Math.Exp(J0 + 0.5 * Math.Pow(JVol, 2.0)) - 1.0;

            double tol = 1e-8;

            // A nu within 1e-8 of zero selects the lognormal branch in EvolveStateVariables.
            useStoVol = !nu.EqualTo(0.0, tol);

            // Jumps are switched off only when J0 and JVol are both near zero; a nonzero Poisson
            // mean alone does not switch them on.
            if (J0.EqualTo(0.0, tol) && JVol.EqualTo(0.0, tol))
            {
                useJumps = false;
                return;
            }

            useJumps = true;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="totalMC"></param>
        /// <param name="optParameters"></param>
        public void OptimumStateVariables(int totalMC, double[] optParameters)
        {
            // These flags are set only here. The per-variable setters in subclasses leave
            // useStoVol and useJumps as this call left them.
            SetParameters(optParameters);

            double newSigma;

            // Must follow SetMaturity for the same maturity, since the evolution reads nTimeSteps
            // and timeOffset. It covers totalMC paths, which may differ from nMC.
            for (int mcIdx = 0; mcIdx < totalMC; mcIdx++)
            {
                double X = stateVariables[mcIdx][0];
                double sigma = stateVariables[mcIdx][1];

                // Overwrites the stored state, so the next maturity's simulation continues from
                // this maturity's end.
                stateVariables[mcIdx][0] = EvolveStateVariables(mcIdx, X, sigma, out newSigma);
                stateVariables[mcIdx][1] = newSigma;
            }
        }
    }

    /// <summary>
    ///
    /// </summary>
    public class GenericFXObjective1D : GenericFXObjective
    {
        // SABR variables
        private OptimizeOn optimizeOn;

        /// <summary>
        /// Sets one free parameter, then simulates nMC paths from the stored state without changing
        /// it. It returns squared pricing errors averaged over paths.
        /// </summary>
        public override double Value(double x)
        {
            SetParameter(x);

            double[] payoffs = new double[nOptions].Set(0.0);
            double atmPayoff = 0.0;
            double newSigma;

            // Monte Carlo simulation
            for (int mcIdx = 0; mcIdx < nMC; mcIdx++)
            {
                double X = stateVariables[mcIdx][0];
                double sigma = stateVariables[mcIdx][1];
                X = EvolveStateVariables(mcIdx, X, sigma, out newSigma);

                // No discounting is applied, matching the market prices computed on the forward.
                double df = 1.0;

                double Y = fwd * X;

                // This the fastest option
                if (optimizeOn == OptimizeOn.Alpha)
                {
                    // When fitting alpha, only the ATM option is priced, so each evaluation costs
                    // one payoff per path.
                    atmPayoff += ((areCalls[atmIdx]) ? Math.Max(Y - strikes[atmIdx], 0.0) : Math.Max(strikes[atmIdx] - Y, 0.0)) / df;
                }
                // Update options
                else
                {
                    for (int idx = 0; idx < nOptions; idx++)
                    {
                        payoffs[idx] += ((areCalls[idx]) ? Math.Max(Y - strikes[idx], 0.0) : Math.Max(strikes[idx] - Y, 0.0)) / df;
                    }
                }
            }

            // Update Monte Carlo
            double val = 0.0;

            if (optimizeOn == OptimizeOn.Alpha)
            {
                atmPayoff /= dMC;
                // The ATM error is not weighted; the weights apply only in the all-options branch.
                val += Math.Pow(atmPayoff - mktPrices[atmIdx], 2.0);
            }
            else
            {
                for (int idx = 0; idx < nOptions; idx++)
                {
                    payoffs[idx] /= dMC;
                    val += weights[idx] * Math.Pow(payoffs[idx] - mktPrices[idx], 2.0);
                }
            }

            return val;
        }

        /// <summary>
        /// Also refreshes the cached quantities derived from the chosen variable; beta has none.
        /// Any other OptimizeOn value throws.
        /// </summary>
        private void SetParameter(double x)
        {
            if (optimizeOn == OptimizeOn.Alpha)
            {
                alpha = x;
                alpha2 = Math.Pow(alpha, 2.0);
            }
            else if (optimizeOn == OptimizeOn.Beta)
            {
                beta = x;
            }
            else if (optimizeOn == OptimizeOn.Nu)
            {
                nu = x;
                nu2 = Math.Pow(nu, 2.0);
                half_nu2 = 0.5 * nu2;
            }
            else if (optimizeOn == OptimizeOn.Rho)
            {
                rho = x;
                sqrtmRho2 = Math.Sqrt(1.0 - Math.Pow(rho, 2.0));
            }
            else
            {
                throw new Exception("Invalid choice of optimization variable");
            }
        }

        public void SetOptimizationVariable(OptimizeOn variable)
        {
            optimizeOn = variable;
        }
    }

    /// <summary>
    /// Convenient objective functions for calibration
    /// </summary>
    public class GenericFXObjectiveJumpDiffusion : GenericFXObjectiveMultiD
    {
        /// <summary>
        /// The free parameters are alpha, J0 and JVol. JAmp is recomputed here so the jump
        /// compensator matches the new values.
        /// </summary>
        protected override void SetOptimizationParameters(double[] x)
        {
            alpha = x[0];
            J0 = x[1];
            JVol = x[2];
            alpha2 = Math.Pow(alpha, 2.0);
            JAmp = Math.Exp(J0 + 0.5 * Math.Pow(JVol, 2.0)) - 1.0;
        }

        /// <summary>
        /// Maps the full vector to {alpha, J0, JVol}, taken from indices 0, 5 and 6.
        /// </summary>
        public override double[] StripFullParameters(double[] fullParameters)
        {
            double[] x = new[] {fullParameters[0],
                fullParameters[5],
                fullParameters[6]};

            return x;
        }

        public override double[] UpdateFullParameters(double[] oldParameters, double[] x)
        {
            // Starts from a copy of the old vector, so only the three free slots change and the
            // caller's array is left intact.
            double[] newParameters = oldParameters.Copy();

            newParameters[0] = x[0];
            newParameters[5] = x[1];
            newParameters[6] = x[2];

            return newParameters;
        }
    }

    /// <summary>
    /// Uses the same mapping and parameter setting as GenericFXObjectiveJumpDiffusion.
    /// </summary>
    public class GenericFXObjectiveJumps : GenericFXObjectiveMultiD
    {
        protected override void SetOptimizationParameters(double[] x)
        {
            alpha = x[0];
            J0 = x[1];
            JVol = x[2];
            alpha2 = Math.Pow(alpha, 2.0);
            JAmp = Math.Exp(J0 + 0.5 * Math.Pow(JVol, 2.0)) - 1.0;
        }

        public override double[] StripFullParameters(double[] fullParameters)
        {
            double[] x = new[] {fullParameters[0],
                fullParameters[5],
                fullParameters[6]};

            return x;
        }

        public override double[] UpdateFullParameters(double[] oldParameters, double[] x)
        {
            double[] newParameters = oldParameters.Copy();

            newParameters[0] = x[0];
            newParameters[5] = x[1];
            newParameters[6] = x[2];

            return newParameters;
        }
    }

    public class GenericFXObjectiveDiffusion : GenericFXObjectiveMultiD
    {
        /// <summary>
        /// The free parameters are the first four: alpha, beta, nu and rho. sqrt(1 - rho^2) is real
        /// only for |rho| &lt;= 1.
        /// </summary>
        protected override void SetOptimizationParameters(double[] x)
        {
            alpha = x[0];
            beta = x[1];
            nu = x[2];
            rho = x[3];
            alpha2 = Math.Pow(alpha, 2.0);
            nu2 = Math.Pow(nu, 2.0);
            half_nu2 = 0.5 * nu2;
            sqrtmRho2 = Math.Sqrt(1.0 - Math.Pow(rho, 2.0));
        }

        public override double[] StripFullParameters(double[] fullParameters)
        {
            double[] x = new double[4];

            // Copies indices 0-3 of the full vector in order.
            for (int idx = 0; idx < 4; idx++)
            {
                x[idx] = fullParameters[idx];
            }

            return x;
        }

        public override double[] UpdateFullParameters(double[] oldParameters, double[] x)
        {
            // Copies the old vector and overwrites indices 0-3, keeping the jump parameters.
            double[] newParameters = oldParameters.Copy();

            for (int idx = 0; idx < 4; idx++)
            {
                newParameters[idx] = x[idx];
            }

            return newParameters;
        }
    }

    /// <summary>
    ///
    /// </summary>
    public abstract class GenericFXObjectiveMultiD : GenericFXObjective
    {
        /// <summary>
        /// Subclasses define the free parameters. Strip extracts them from the full vector, Update
        /// writes them back into a copy, and SetOptimizationParameters loads them into the fields.
        /// </summary>
        protected abstract void SetOptimizationParameters(double[] x);
        public abstract double[] StripFullParameters(double[] fullParameters);
        public abstract double[] UpdateFullParameters(double[] oldParameters, double[] x);

        /// <summary>
        /// Objective functions valid for all SABR variations
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public override double Value(double[] x)
        {
            // Prices every option for the current maturity on every path and returns the weighted
            // squared errors of the path averages.
            SetOptimizationParameters(x);

            double[] payoffs = new double[nOptions].Set(0.0);
            double newSigma;

            // Monte Carlo simulation
            for (int mcIdx = 0; mcIdx < nMC; mcIdx++)
            {
                double X = stateVariables[mcIdx][0];
                double sigma = stateVariables[mcIdx][1];
                X = EvolveStateVariables(mcIdx, X, sigma, out newSigma);

                double df = 1.0;
                double Y = fwd * X;

                // Update options
                for (int idx = 0; idx < nOptions; idx++)
                {
                    payoffs[idx] += ((areCalls[idx]) ? Math.Max(Y - strikes[idx], 0.0) : Math.Max(strikes[idx] - Y, 0.0)) / df;
                }
            }

            // Update Monte Carlo
            double val = 0.0;

            for (int idx = 0; idx < nOptions; idx++)
            {
                payoffs[idx] /= dMC;
                val += weights[idx] * Math.Pow(payoffs[idx] - mktPrices[idx], 2.0);
            }

            return val;
        }
    }
}
