using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.BrownianPaths
{
    /// <summary>
    /// Incremental type of Brownian Motion path constructor.
    /// </summary>
    public class IncrementalBrownianPath : SingleBrownianPath
    {
        private int dimension;
        private double[] sqrtTime;
        private double[] increment;

        /// <summary>
        /// Sets the time grid for the Incremental Brownian Motion path constructor.
        /// </summary>
        /// <param name="timeGrid">Time Grid Vector.</param>
        public void SetTimeGrid(double[] timeGrid)
        {
            dimension = timeGrid.Length - 1;
            increment = new double[dimension];
            // Each step uses its own interval, so uneven grids work. A decreasing grid makes Sqrt
            // return NaN.
            sqrtTime = new double[dimension];

            for (int i = 0; i < dimension; ++i)
                sqrtTime[i] = Math.Sqrt(timeGrid[i + 1] - timeGrid[i]);
        }

        /// <summary>
        /// Build a standard Brownian Motion path.
        /// </summary>
        /// <param name="uniform">uniform random deviates.</param>
        public void BuildPath(double[] uniform)
        {
            // One uniform per step, in order. A uniform within 1e-13 of 0 or 1 gives a huge
            // sentinel increment.
            for (int j = 0; j < dimension; ++j)
                increment[j] = sqrtTime[j] * NormalFunction.CumulativeInverse(uniform[j]);
        }

        /// <summary>
        /// Returns the increment in the Brownian Motion path. 
        /// W(t_{j+1}) - W(t_j)
        /// </summary>
        /// <param name="timeStep">Time step.</param>
        /// <returns>Increment.</returns>
        public double GetIncrement(int timeStep)
        {
            return increment[timeStep];
        }
    }
}
