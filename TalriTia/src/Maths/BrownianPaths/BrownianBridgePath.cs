using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.BrownianPaths
{
    //! Brownian Bridge and Brownian Motion path constructor.
    /*! 
    The Brownian Bridge construction takes an array of 
    uniform random deviates \f$ {U_i} \f$  and creates a Brownian 
    Motion process W(t) using a Brownian bridge recursion.

      De-clustering of the low discrepancy sequence is desirable,
      since the Brownian Motion path built with a recursive bridging method is 
      valid for any uniform sample.
    The Van der Corput and Halton Sequences must be de-clustered. 
    The Sobol is a de-clustered sequence by construction.
    */
    public class BrownianBridgePath : SingleBrownianPath
    {
        private int     dimension;
        /// <summary>
        /// path[k] holds W at timeGrid[k+1]. For the i-th uniform, bridgeIndex is the point it
        /// fixes, and leftIndex and rightIndex bracket points already built.
        /// </summary>
        private int[]   bridgeIndex;
        private int[]   leftIndex;
        private int[]   rightIndex;
        private double[] leftWeight;
        private double[] rightWeight;
        private double[] stDev;
        private double[] increment;
        private double[] path;

        /// <summary>
        /// Sets the Time Grid for the path.
        /// </summary>
        /// <param name="timeGrid">Time grid for T[0] = to, T[N-1] = T.</param>
        public void SetTimeGrid(double[] timeGrid)
        {
            // dimension counts steps, one fewer than the grid points.
            dimension = timeGrid.Length - 1;

            bridgeIndex = new int[dimension];
            leftIndex   = new int[dimension];
            rightIndex  = new int[dimension];

            leftWeight  = new double[dimension];
            rightWeight = new double[dimension];
            stDev       = new double[dimension];

            int[] done  = new int[dimension];

            done[dimension - 1] = 1;

            bridgeIndex[0] = dimension - 1;

            // The first uniform sets the terminal value, with standard deviation sqrt of the last
            // grid time.
            stDev[0] = Math.Sqrt(timeGrid.Back());

            leftWeight[0] = rightWeight[0] = 0.0;

            int left =0;
            for (int i = 1; i < dimension; ++i)
            {
                while (done[left] != 0) ++left;

                int right = left;
                while (done[right] == 0) ++right;

                int middle = left + (right - 1 - left) / 2;

                done[middle] = i;
                bridgeIndex[i] = middle;
                leftIndex[i] = left;
                rightIndex[i] = right;

                // Bridge weights are proportional to the opposite sub-interval. Grid 0,1,2,3,4
                // with left 0, right 3, middle 1 gives var_l 2, var_r 2, var_t 4, both weights 0.5
                // and stDev 1.
                double var_l = timeGrid[right + 1] - timeGrid[middle + 1];
                double var_r = timeGrid[middle + 1] - timeGrid[left];
                double var_t = timeGrid[right + 1] - timeGrid[left];

                leftWeight[i] = var_l / var_t;
                rightWeight[i] = var_r / var_t;
                stDev[i] = Math.Sqrt(var_l * var_r / var_t);

                // The next gap starts after right. Wrapping to 0 begins the next, finer bisection
                // level.
                left = right + 1;
                if (left >= dimension)
                    left = 0;
            }

            increment = new double[dimension];
            path      = new double[dimension];
        }

        /// <summary>
        ///  Builds the path with a bridging method.
        /// </summary>
        /// <param name="uniform">Uniform variates in (0,1).</param>
        public void BuildPath(double[] uniform)
        {
            path[dimension - 1] = stDev[0] * NormalFunction.CumulativeInverse(uniform[0]);

            for (int i = 1; i < dimension; ++i)
            {
                int left = leftIndex[i];
                int right = rightIndex[i];
                int middle = bridgeIndex[i];

                double z = NormalFunction.CumulativeInverse(uniform[i]);

                // left 0 means the bridge starts from W at timeGrid[0], taken as 0, so only the
                // right end contributes.
                if (left != 0)
                    path[middle] = leftWeight[i] * path[left - 1] + rightWeight[i] * path[right] + stDev[i] * z;
                else
                    path[middle] = rightWeight[i] * path[right] + stDev[i] * z;
            }

            // The first increment is measured from the zero start.
            increment[0] = path[0];
            for (int i = 1; i < dimension; ++i) increment[i] = path[i] - path[i - 1];
        }

        /// <summary>
        /// Return the increment in the Brownian Motion path.
        /// </summary>
        /// <param name="timeStep">Time step.</param>
        /// <returns> W(t_{j+1}) - W(t_j).</returns>
        public double GetIncrement(int timeStep)
        {
            return increment[timeStep];
        }
    }
}
