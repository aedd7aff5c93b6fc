/*
 * Turns piecewise-constant volatilities and exponents, given at parameter times, into per-step
 * values on a time grid and scales them by a capped power of spot. SetParameters stores the inputs
 * and accumulates variance at each parameter time. SetTimeGrid then differences that cumulative
 * variance over each grid step and caches the step variance, its square root and the step's
 * exponent. The spot-dependent getters read only these caches, so SetParameters must come before
 * SetTimeGrid, which must come before them.
 */
using System;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Valuation
{
    public class CEV : LocalVolatility
    {
        // Parameters

        private double[] parameterTimes;
        private double[] parameterVols;
        private double[] parameterBetas;

        // Derived

        private double[] parameterVars;

        // Caches

        private double[] discretizedVars;
        private double[] discretizedStDevs;
        private double[] discretizedBetas;
        private double[] discretizedBetasLog;

        // Parameters
        
        private const double timeEpsilon = 1.0e-8;
        /// <summary>
        /// Cap on the spot scaling: its square bounds variances, and it bounds standard deviations
        /// and slopes.
        /// </summary>
        private double threshold;
        private double threshold2;

        public CEV(double threshold_)
        {
            threshold = threshold_;
            threshold2 = System.Math.Pow(threshold, 2);
        }

        public void SetParameters(double[] parameterTimes_, double[] parameterVols_, double[] parameterBetas_)
        {
            parameterTimes = parameterTimes_;
            parameterVols = parameterVols_;
            parameterBetas = parameterBetas_;

            CalculateAtCanonicalPoints();
        }

        public override void SetTimeGrid(double[] timeGrid)
        {
            int nMax = timeGrid.Length - 1;
            discretizedVars = new double[nMax];
            discretizedBetas = new double[nMax];
            discretizedStDevs = new double[nMax];
            discretizedBetasLog = new double[nMax];
            for (int i = 0; i < nMax; i++)
            {
                // Step variance taken from the cumulative curve; e.g. times {0,2} with vols
                // {0.01,0.02} and a step from 1 to 3 give 0.0006 - 0.0001 = 0.0005.
                double dVar = Variance(timeGrid[i + 1]) - Variance(timeGrid[i]);
                discretizedVars[i] = dVar;
                discretizedStDevs[i] = System.Math.Sqrt(dVar);
                // The exponent comes from the parameter piece in force at the step start and is
                // not averaged over the step.
                int idx = parameterTimes.UpperBound(timeGrid[i], timeEpsilon) - 1;
                discretizedBetas[i] = parameterBetas[idx];
                discretizedBetasLog[i] = 2 * (parameterBetas[idx] - 1.0);
            }
        }
        public override void SetLattice(double[] timeGrid, double[][] spotGrid)
        {
            throw new Exception("Configuration of lattice variance not supported for CEV model");
        }
        public override double Variance(int timeIdx, int spotIdx)
        {
            throw new Exception("Lattice variance not supported for CEV model");
        }
        public override double Variance(int timeIdx, double spot)
        {
            double var = discretizedVars[timeIdx];
            // A near-zero or negative spot returns the capped value directly and skips the power
            // of that spot.
            if (spot < timeEpsilon) return threshold2 * var;
            else
            {
                double logBeta = discretizedBetasLog[timeIdx];
                // Variance scaled by spot^(2(beta-1)) and capped at threshold² times the step
                // variance; e.g. var 0.04, beta 0.5 and spot 0.04 give 1.0, below a cap of 4 when
                // threshold is 10.
                return System.Math.Min(var * System.Math.Pow(spot, logBeta), threshold2 * var);
            }
        }

        public override double NormalStDev(int timeIdx, double spot)
        {
            if (spot < timeEpsilon) return 0;
            double sig = discretizedStDevs[timeIdx];
            double beta = discretizedBetas[timeIdx];
            // Standard deviation sig·spot^beta, capped by the linear bound threshold·sig·spot.
            return System.Math.Min(sig * System.Math.Pow(spot, beta), threshold * sig * spot);
        }
        public override double DiffNormalStDev(int timeIdx, double spot)
        {
            double sig = discretizedStDevs[timeIdx];
            double thresholdSig = threshold * sig;
            if (spot < timeEpsilon) return thresholdSig;
            double beta = discretizedBetas[timeIdx];
            // Slope of sig·spot^beta, clipped to ±threshold·sig, which is the slope of the linear
            // cap.
            double res = sig * beta * System.Math.Pow(spot, beta - 1.0);
            if (res < -thresholdSig) return -thresholdSig;
            else if (res > thresholdSig) return thresholdSig;
            else return res;
        }

        private double Variance(double t)
        {
            if (t <= 0.0) return 0.0;
            int idx = parameterTimes.UpperBound(t, timeEpsilon) - 1;
            double sig = parameterVols[idx];
            return parameterVars[idx] + sig * sig * (t - parameterTimes[idx]);
        }

        private void CalculateAtCanonicalPoints()
        {
            int nMax = parameterTimes.Length;
            parameterVars = new double[nMax];
            for (int i = 0; i < nMax; i++)
            {
                if (i == 0) parameterVars[i] = 0.0;
                else
                {
                    double sig = parameterVols[i - 1];
                    parameterVars[i] = parameterVars[i - 1] + sig * sig * (parameterTimes[i] - parameterTimes[i - 1]);
                }
            }
        }
    }
}
