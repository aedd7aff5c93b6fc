using System;
using TalriTia.Maths.Functions;
using TalriTia.Market;
using TalriTia.Maths;

namespace TalriTia.Valuation
{
    /// <summary>
    /// This class is needed because it will fit to the UI client
    /// </summary>
    public class DupireFXCalibration : LocalVolatilityFXCalibration
    {
        private DupireFXCalibrationConfiguration config;
        private DupireFXCalibrationReport report;
        private const double timeEpsilon = 1.0e-8;

        /// <summary>
        /// 
        /// </summary>
        protected bool stochasticRates;

        private ZeroSurface zeroSurface;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="baseSurface_"></param>
        /// <param name="config_"></param>
        public DupireFXCalibration(VolatilitySurface baseSurface_, DupireFXCalibrationConfiguration config_)
                                   : base(baseSurface_)
        {
            config = config_;

            // Create a zero surface from an FX volatility surface and a domestic/foreign yield
            zeroSurface = ((FXSurface)baseSurface).CalibrateZeroSurface(config.ZeroSurfaceType);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mktDate"></param>
        /// <returns></returns>
        public DupireVolatility Calibrate(Date mktDate)
        {
            // Expiries of the base surface
            baseSurface.Expiries();

            // Create time-grid for Volatility surface
            double[] tGrid = TimeGrid(mktDate);

            // Add times contained in the time grid configuration
            AddTimes(ref tGrid);

            // Final number of times
            int nTimes = tGrid.Length;

            report = new DupireFXCalibrationReport();
            report.FittedOptions = new DupireFXFittedOption[nTimes - 1];
            
            // Strikes, first time is a duplicate
            double[][] strikeMatrix = CreateStrikes(tGrid);

            // Every row has config.NumberStrikes strikes, so row 0 gives the width. Strikes are in
            // zero-surface units with 1.0 at the money.
            int nStrikes = strikeMatrix[0].Length;

            // Row the maturity and column the strike index
            double[][] lvMatrix = new double[nTimes][].SetSize(nStrikes);

            // This function should be overridden on inherited calibration routines
            CalculateMatrix(tGrid, strikeMatrix, ref lvMatrix);

            // Last row is a duplicate
            lvMatrix[nTimes - 1] = lvMatrix[nTimes - 2].Copy();

            // Create Dupire surface
            DupireVolatility lvSurface = new DupireVolatility();
            lvSurface.SetParameters(tGrid, strikeMatrix, lvMatrix);

            return lvSurface;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="file"></param>
        public void PublishReport(string file)
        {
            if (report != null) XmlManager.Serialize(file, report);
        }

        /// <summary>
        /// To be overridden by different methods
        /// </summary>
        /// <param name="tGrid"></param>
        /// <param name="strikes"></param>
        /// <param name="lvMatrix"></param>
        protected virtual void CalculateMatrix(double[] tGrid, double[][] strikes, ref double[][] lvMatrix)
        {
            int nt = tGrid.Length;
            int nk = strikes[0].Length;

            // Row tIdx uses the interval from tGrid[tIdx] to tGrid[tIdx + 1], so only nt - 1 rows
            // are filled here.
            for (int tIdx = 0; tIdx < nt - 1; tIdx++)
            {
                double tc = tGrid[tIdx];
                double tn = tGrid[tIdx + 1];

                for (int kIdx = 0; kIdx < nk; kIdx++)
                {
                    // The base method applies no stochastic-rate correction.
                    lvMatrix[tIdx][kIdx] = DupireFormula(tc, tn, strikes[tIdx][kIdx], baseSurface, 0.0);
                }
            }
        }

        /// <summary>
        /// Initially we considered a mixture of Dupire and Dumas calibration routines. The problem is that the latter
        /// relies on notional expiries which are natural for equity strips but strange for FX surfaces. Hence, we implement
        /// the Dupire method and then we add some Taylor correction for the stochastic rates
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="te"></param>
        /// <param name="x"></param>
        /// <param name="surface"></param>
        /// <param name="stoCorrec"></param>
        /// <returns></returns>
        protected double DupireFormula(double ts, double te, double x,
                                     VolatilitySurface surface, double stoCorrec = 0.0)
        {
            int localVolMethod = zeroSurface.LocalVolMethod();

            double volAtStart, dvarDtS;
            double denS, lvS, stoCorrAdj = 0.0;

            // These are small numbers to protect intermediate results
            double startTimeEpsilon = 1.0e-4;
            double strikeEpsilon = 1.0e-5;
            double volEpsilon = 1.0e-6;
            // 1e-6 times sqrt(1e-4), that is 1e-8.
            double densityEpsilon = volEpsilon * Math.Sqrt(startTimeEpsilon);

            // We treat separately the first time point 
            if (Math.Abs(ts) < startTimeEpsilon)
            {
                // At time zero there is no start-time variance, so the zero-surface vol at the end
                // of the interval is used.
                return zeroSurface.Volatility(te, x);
            }

            // Start time derivative of total variance
            dvarDtS = zeroSurface.DVarianceDt(ts, te, x);

            // We cannot attempt this division when the strike is zero(the variance derivative does not make sense either)
            if (x < strikeEpsilon)
                return Math.Sqrt(dvarDtS);

            // Zero surface volatility at start time
            volAtStart = zeroSurface.Volatility(ts, x);

            // Analytic calibration
            if (localVolMethod == (int)LocalVolatilityCalibrationMethod.Dupire)
            {
                // Derivatives of zero surface
                double dvoldx = zeroSurface.DVolatilityDx(ts, x);
                double d2voldx2 = zeroSurface.D2VolatilityDx2(ts, x);

                // Here protect the results for zero volatility
                if (volAtStart.EqualTo(0.0, volEpsilon))
                    return 0.0;

                // Increment Dupire formula derivatives
                dvoldx *= x;
                d2voldx2 *= x * x;

                // Add a convexity term to the stochastic rates
                double d1 = (-Math.Log(x) / volAtStart) + 0.5 * volAtStart * ts;

                // Increment Dupire formula derivatives
                double firstFac = 1.0 + d1 * dvoldx;
                firstFac *= firstFac;

                // dvoldx and d2voldx2 were scaled above by x and x^2, so this denominator is in
                // strike terms.
                denS = volAtStart * ts * (d2voldx2 - d1 * dvoldx * dvoldx) + firstFac;

                if (stochasticRates)
                {
                    double sigSqrT = volAtStart * Math.Sqrt(ts);
                    double stoCorrD2 = -Math.Log(x) / sigSqrT - 0.5 * sigSqrT;

                    // Taylor expansion to first order
                    stoCorrAdj = 2.0 * sigSqrT * Constant.C_SQRT2PI * Math.Exp(0.5 * stoCorrD2 * stoCorrD2) * stoCorrec;

                    // Check for reasonable results
                    double sclLimit = 1.0;
                    double absValue = Math.Abs(stoCorrAdj);

                    // The correction is clamped to at most dvarDtS in size, and an infinite value
                    // keeps its sign. NaN fails the positive test and becomes -dvarDtS. Example:
                    // dvarDtS 0.02 and a correction of 0.05 give 0.02, which makes the numerator
                    // zero.
                    if (absValue > sclLimit * dvarDtS || double.IsInfinity(absValue) || double.IsNaN(absValue))
                    {
                        if (stoCorrAdj > 0.0)
                            stoCorrAdj = sclLimit * dvarDtS;
                        else
                            stoCorrAdj = -sclLimit * dvarDtS;
                    }
                }

                lvS = (dvarDtS - stoCorrAdj) / denS;
            }
            // PDE calibration
            else if (localVolMethod == (int)LocalVolatilityCalibrationMethod.Blended)
            {
                double sigSqrT = volAtStart * Math.Sqrt(ts);

                // More machine precission at hand
                if (sigSqrT.EqualTo(0.0, densityEpsilon))
                    return 0.0;

                double d2 = -Math.Log(x) / sigSqrT - 0.5 * sigSqrT;
                double cumDensity = Math.Exp(-0.5 * d2 * d2) / Constant.C_SQRT2PI;
                double density = zeroSurface.Density(ts, 1.0, x);

                denS = sigSqrT * x * density / cumDensity;

                lvS = dvarDtS / denS;

                if (stochasticRates)
                {
                    lvS -= 2 * stoCorrec / x / density;
                }
            }
            else
            {
                throw new Exception("Invalid Dupire calculation method");
            }

            // In principle (for non-monotonic strikes and volatilities), this division can lead to negative numbers
            if (!(lvS < 0.0))
            {
                return Math.Sqrt(lvS);
            }

            return 0.0;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tGrid"></param>
        /// <returns></returns>
        private double[][] CreateStrikes(double[] tGrid)
        {
            int ntimes = tGrid.Length;
            int nstrikes = config.NumberStrikes;
            double[][] strikes = new double[ntimes][].SetSize(nstrikes);

            // Percentile of strikes defined in zero-space
            double xLowPercentile = NormalFunction.CumulativeInverse(config.LowPercentile);
            double xHighPercentile = NormalFunction.CumulativeInverse(config.HighPercentile);
            
            // Time zero does not have ATM volatility to shift so start this loop at 1
            for (int idx = 1; idx < ntimes; idx++)
            {
                double t = tGrid[idx];

                double zeroVol = zeroSurface.Volatility(t, 1.0);
                double stDev = zeroVol * Math.Sqrt(t);

                // Strike at quantile z of a driftless lognormal with ATM 1, exp(-0.5 sd^2 + sd z).
                // Zero vol 0.10 and t = 1 give sd = 0.10, and z = -1.645 then gives about 0.844.
                double minStrike = Math.Exp(-stDev * (0.5 * stDev - xLowPercentile));
                double maxStrike = Math.Exp(-stDev * (0.5 * stDev - xHighPercentile));

                // The lower half runs evenly from minStrike to exactly 1.0 at index mid, and the
                // upper half runs from 1.0 to maxStrike. NumberStrikes 5 gives mid 2 and strikes
                // min, ., 1, ., max. NumberStrikes must be at least 2; with 1, mid is 0 and this
                // divides by zero.
                int mid = nstrikes / 2;
                double delta = (1.0 - minStrike) / mid;

                for (int kIdx = 0; kIdx < mid + 1; kIdx++)
                {
                    strikes[idx][kIdx] = minStrike + kIdx * delta;
                }

                delta = (maxStrike - 1.0) / (nstrikes - mid - 1);

                for (int kIdx = mid + 1; kIdx < nstrikes; kIdx++)
                {
                    strikes[idx][kIdx] = 1.0 + (kIdx - mid) * delta;
                }
            }

            // First row is a copy of the second one
            strikes[0] = strikes[1].Copy();

            return strikes;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tGrid"></param>
        private void AddTimes(ref double[] tGrid)
        {
            // Configured times are merged in, near-duplicates within 1e-8 are removed, and the
            // result is sorted ascending.
            tGrid = VectorAlgebra.MergeVectors(tGrid, TimeGridTools.ExtraTimes(config.TimeGrid, tGrid));
            tGrid = tGrid.RemoveDuplicates(timeEpsilon);
            Array.Sort(tGrid);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class DupireFXCalibrationReport
    {
        public DupireFXFittedOption[] FittedOptions { get; set; }
    }

    /// <summary>
    /// 
    /// </summary>
    public class DupireFXFittedOption
    {
        public Date MarketMaturity { get; set; }

        public double Forward { get; set; }

        public double Strike { get; set; }

        public double MarketVolatility { get; set; }

        public double ModelTime { get; set; }

        public double ModelVolatility { get; set; }

        public string CalibrationWarning { get; set; }
    }

    /// <summary>
    /// 
    /// </summary>
    public class DupireFXCalibrationConfiguration
    {
        public string ZeroSurfaceType { get; set; }

        // Strike step size configuration
        public int NumberStrikes { get; set; }

        public double LowPercentile { get; set; }

        public double HighPercentile { get; set; }

        public int NumberSimulations { get; set; }

        public TermStepGrid TimeGrid { get; set; }
    }
}
