using System;
using TalriTia.Maths.Algebra;

namespace TalriTia.Maths.BrownianPaths
{
    /// <summary>
    /// Multiple-factor Brownian Motion Path Generator.
    /// </summary>
    public class MultipleBrownianPath
    {
        /// <summary>
        /// Call order: constructor, optional correlation setter, SetTimeGrid, then BuildPath per
        /// sample. GetIncrement reads the last built sample.
        /// </summary>
        private SingleBrownianPath[]      independentBMs;
        private double[][]                  factorLoading;
        private double[][]                  uniformVectors;
        private double[][]                  correlatedPaths;
        private double[]                    increments;
        private int                         nFactors;
        private int                         pathSize;
        private bool                        isCorrelated;

        /// <summary>
        /// Constructs a multiple path generator made up of individual 
        /// Brownian Motion paths generated via "Incremental" or "BrownianBridge" methods.
        /// </summary>
        /// <param name="constructionType">Type of path construction to use.</param>
        /// <param name="nFactors_">Number of factors.</param>
        public MultipleBrownianPath( string constructionType, int nFactors_)
        {
            nFactors = nFactors_;

            if (constructionType == "Incremental")
            {
                independentBMs = new IncrementalBrownianPath[nFactors];

                for (int i = 0; i < nFactors; ++i)
                    independentBMs[i] = new IncrementalBrownianPath();
            }
            else if (constructionType == "BrownianBridge")
            {
                independentBMs = new BrownianBridgePath[nFactors];

                for (int i = 0; i < nFactors; ++i)
                    independentBMs[i] = new BrownianBridgePath();
            }
            else
                throw new Exception("Invalid Brownian motion type: " + constructionType);

            // Rows receive their length in SetTimeGrid, once the step count is known.
            correlatedPaths = new double[nFactors][];
            uniformVectors  = new double[nFactors][];
            increments      = new double[nFactors];
        }

        /// <summary>
        /// Set the correlated Brownian paths by factor loading.
        /// </summary>
        /// <param name="factorLoading_">Factor loading matrix.</param>
        public void SetByFactorLoading(double[][] factorLoading_)
        {
            if (factorLoading_.Length != nFactors && factorLoading_[0].Length != nFactors )
                throw new Exception("Invalid factor loading input in Brownian motion");

            factorLoading = factorLoading_.Copy();
            isCorrelated = true;
        }

        /// <summary>
        /// Sets the correlated Brownian path by a decorrelation method. 
        /// </summary>
        /// <param name="correlations">Correlation matrix.</param>
        /// <param name="method">Method used: "Cholesky" or "SVD".</param>
        public void SetByCorrelation(double[][] correlations, string method)
        {
            if (method == "Cholesky")
                factorLoading = FactorLoading.Cholesky(correlations, false);
            else if (method == "SVD")
                factorLoading = FactorLoading.SVD(correlations);
            else
                throw new Exception("Invalid correlation decomposition method: " + method);

            // Nothing resets isCorrelated, so once set, correlation stays on for this instance.
            isCorrelated = true;
        }

        /// <summary>
        /// Sets the time grid across n-Brownian Motion paths.
        /// </summary>
        /// <param name="timeGrid">Time grid.</param>
        public void SetTimeGrid(double[] timeGrid)
        {
            // All factors share one time grid.
            for (int i = 0; i < nFactors; ++i) independentBMs[i].SetTimeGrid(timeGrid);

            pathSize = timeGrid.Length - 1;

            correlatedPaths.SetSize(pathSize);
            uniformVectors.SetSize(pathSize);
        }

        /// <summary>
        /// Build the Brownian Motion path by transforming the uniform vector input.
        /// </summary>
        /// <param name="uniform">Vector of uniform random variates.</param>
        public void BuildPath(double[] uniform)
        {
            // uniform must hold nFactors * pathSize values.
            SplitUniforms(uniform);

            for (int i = 0; i < nFactors; ++i)   independentBMs[i].BuildPath(uniformVectors[i]);

            for (int timeStep = 0; timeStep < pathSize; ++timeStep)
            {
                for (int asset = 0; asset < nFactors; ++asset)  increments [asset] = independentBMs[asset].GetIncrement(timeStep);

                // Without a loading matrix the factors stay independent.
                if (isCorrelated)
                {
                    for (int asset = 0; asset < nFactors; ++asset)
                        correlatedPaths[asset][timeStep] = VectorAlgebra.InnerProduct(increments, factorLoading[asset]);
                }
                else
                {
                    for (int asset = 0; asset < nFactors; ++asset)
                        correlatedPaths[asset][timeStep] = increments[asset];
                }
            }
        }

        /// <summary>
        /// Returns the increment in the Brownian motion 
        /// for a particular time step and component.
        /// </summary>
        /// <param name="timeStep">Time step.</param>
        /// <param name="component">Component.</param>
        /// <returns> W_[component] (t_{j+1} ) - W_{component} (t_j) </returns>
        public double GetIncrement(int timeStep, int component)
        {
            return correlatedPaths[component][timeStep];
        }

        /// <summary>
        /// Splits the uniform array input into a distint vector for each factor.
        /// </summary>
        /// <param name="uniform">Uniform random variates in (0,1) for each dimension.</param>
        private void SplitUniforms(double[] uniform)
        {
            for (int timeStep = 0; timeStep < pathSize; ++timeStep)
            {
                // Interleaved step-major: with 2 factors, uniform[0], uniform[2], ... feed factor
                // 0 and uniform[1], uniform[3], ... feed factor 1. Under a bridge, the first
                // nFactors uniforms therefore set the terminal values.
                int component = nFactors * timeStep;
                for (int asset = 0; asset < nFactors; ++asset)
                    uniformVectors[asset][timeStep] = uniform[component + asset];
            }
        }
    }
}
