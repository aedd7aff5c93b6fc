/*
 * Static helpers for time grids. They fill extra simulation times between base grid nodes by term
 * bucket, convert unpaid cash-flow dates to year fractions and find a value in interval lists.
 * They also build uniform grids and drop negative times.
 */
using TalriTia.Trades;
using System;
using System.Collections.Generic;

namespace TalriTia.Valuation
{
    public class TimeGridTools
    {
        /// <summary>
        /// Returns only interior points of each bucket, never its ends. Warm-up steps split
        /// [timeGrid[0], timeGrid[1]], then the short-term horizon, the mid-term horizon and the
        /// last base time each add a bucket only if they lie beyond the previous end; e.g. base {0,
        /// 0.25, …} with 5 warm-up steps adds 0.05, 0.1, 0.15 and 0.2.
        /// </summary>
        public static double[] ExtraTimes(TermStepGrid termStepGrid, double[] timeGrid)
        {
            if (timeGrid.Length < 2)
                throw new Exception("Base time grid not built");

            var result = new List<double>();

            int nSteps = termStepGrid.WarmUpSteps;
            double lwGrid = timeGrid[0];
            double upGrid = timeGrid[1];
            double step = (upGrid - lwGrid) / nSteps;
            for (int i = 1; i < nSteps; i++)
                result.Add(lwGrid + i * step);

            if (termStepGrid.ShortTermHorizon > upGrid)
            {
                lwGrid = upGrid;
                upGrid = termStepGrid.ShortTermHorizon;
                nSteps = termStepGrid.ShortTermSteps;
                step = (upGrid - lwGrid) / nSteps;
                for (int i = 1; i < nSteps; i++)
                    result.Add(lwGrid + i * step);
            }

            if (termStepGrid.MidTermHorizon > upGrid)
            {
                lwGrid = upGrid;
                upGrid = termStepGrid.MidTermHorizon;
                nSteps = termStepGrid.MidTermSteps;
                step = (upGrid - lwGrid) / nSteps;
                for (int i = 1; i < nSteps; i++)
                    result.Add(lwGrid + i * step);
            }

            if (timeGrid.Back() > upGrid)
            {
                lwGrid = upGrid;
                upGrid = timeGrid.Back();
                nSteps = termStepGrid.LongTermSteps;
                step = (upGrid - lwGrid) / nSteps;
                for (int i = 1; i < nSteps; i++)
                    result.Add(lwGrid + i * step);
            }

            return result.ToArray();
        }

        public static void FixPayTimes(CashFlow[] cashFlows, Date valDate, out double[] tFix, out double[] tPay)
        {

            int nFlows = cashFlows.Length;
            List<double> payTimes = new List<double>();
            List<double> fixTimes = new List<double>();
            ModelDayCounter dc = new ModelDayCounter();

            for (int i = 0; i < nFlows; i++)
            {
                CashFlow cf = cashFlows[i];
                // Paid flows are skipped, so tFix and tPay cover unpaid flows only and stay
                // aligned by index.
                if (!cf.IsPaid())
                {
                    payTimes.Add(dc.YearFraction(valDate, cf.Pay));
                    fixTimes.Add(dc.YearFraction(valDate, cf.Fixing));
                }
            }

            tFix = fixTimes.ToArray();
            tPay = payTimes.ToArray();
        }

        /// <summary>
        /// Returns the first i whose interval [X1[i], X2[i]] contains x within epsilon; idx stays 0
        /// when none does, so the result must be checked before idx is used. X2 must be at least as
        /// long as X1.
        /// </summary>
        public static bool IsIn(double x, double[] X1, double[] X2, out int idx, double epsilon = 1E-13)
        {
            bool found = false;
            idx = 0;
            int len = X1.Length;
            for (int i = 0; i < len; i++)
            {
                if ((x > X1[i] - epsilon) && (x < X2[i] + epsilon))
                {
                    found = true;
                    idx = i;
                    break;
                }
            }

            return found;
        }

        public static double[] HomogeneousGrid(double tMax, int nt)
        {
            // nt + 1 equally spaced points from 0 to tMax; tMax 1 with nt 4 gives {0, 0.25, 0.5,
            // 0.75, 1}.
            var newGrid = new double[nt + 1];
            double stepSize = tMax / nt;
            for (int i = 0; i < nt + 1; i++)
            {
                newGrid[i] = i * stepSize;
            }

            return newGrid;
        }

        // Sometimes the first step is negative due to round-off errors
        public static double[] RemoveNegative(double[] oldGrid, double epsilon = 1E-13)
        {
            var newForwardTimeGrid = new List<double>();
            for (int i = 0; i < oldGrid.Length; i++)
            {
                double t = oldGrid[i];
                // Values down to −epsilon are kept as they are rather than clamped to 0, and order
                // is preserved.
                if (t > -epsilon)
                    newForwardTimeGrid.Add(t);
            }
            
            return newForwardTimeGrid.ToArray();
        }
    }
}
