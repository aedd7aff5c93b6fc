/*
 * Maps an optimizer code to a configured instance; only "DE" is recognized, giving differential
 * evolution with five individuals per dimension and F and CR of 0.9.
 */
using System;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Return a new optimizer object
    /// </summary>
    public class OptimizerFactory
    {
        public static Optimizer Get(string type, int maxIter, int dimension)
        {
            Optimizer optimizer = null;
            int maxFunctionEvals = 1000000;
            if (type == "DE")
            {
                optimizer = new DifferentialEvolution(maxFunctionEvals, maxIter, 5 * dimension, 0.9, 0.9);
            }
            else
                 throw new Exception("Invalid optimizer code");

            return optimizer;
        }
    }
}
