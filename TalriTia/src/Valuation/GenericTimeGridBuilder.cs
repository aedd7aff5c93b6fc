using System;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Adds either an evenly spaced grid up to the latest time or term-dependent extra times.
    /// </summary>
    public class GenericTimeGridBuilder : TimeGridBuilder
    {
        // Type of fine grid to add 
        public string FineGridType { get; set; }

        // Homgeneous grid: number of steps
        public int HomogeneousSteps { get; set; }

        // Term structure grid.
        public TermStepGrid TermStepGrid { get; set; }


        protected override double[] FineGrid()
        {
            double[] timeArr;
            if (FineGridType == "Homogeneous")
                timeArr = HomogeneousGrid();
            else if (FineGridType == "SplitTerm")
                timeArr = SplitGrid();
            else
                throw new Exception("Unknown fine grid type");
            return timeArr;
        }

        /// <summary>
        /// TMax reads the current grid, so cash flows must be added before Extend, or the grid only
        /// reaches 0.
        /// </summary>
        private double[] HomogeneousGrid()
        {
            return TimeGridTools.HomogeneousGrid(TMax(), HomogeneousSteps);
        }

        private double[] SplitGrid()
        {
            // Cleans first because ExtraTimes reads the grid. This sorts and deduplicates the
            // builder's own grid as a side effect.
            Clean();
            return TimeGridTools.ExtraTimes(TermStepGrid, timeGrid);
        }
    }

    /// <summary>
    /// Plain settings consumed by TimeGridTools.ExtraTimes.
    /// </summary>
    public class TermStepGrid
    {
        // Determines the number of steps for the initial period of time
        public int WarmUpSteps { get; set; }
        // Time window where we implement a short-term div step grid
        public double ShortTermHorizon { get; set; }
        // Short term time window granularity
        public int ShortTermSteps { get; set; }
        // Time window where we implement a mid-term div step grid
        public double MidTermHorizon { get; set; }
        // Mid term time window granularity
        public int MidTermSteps { get; set; }
        // Long term time window granularity
        public int LongTermSteps { get; set; }
    }
}
