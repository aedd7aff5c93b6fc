/*
 * Base for optimizers that walk from a single start point, bounded by both the evaluation cap and
 * maxIter. Initialize must run before the search: it resets the random draws and settles on a
 * start point that satisfies the fitness constraints.
 */
using System;

namespace TalriTia.Maths.Optimization
{
    public abstract class OptimizerIndividual: Optimizer
    {
        /// <summary>
        /// Maximum number of optimization iterations
        /// </summary>
        protected int maxIter;
        /// <summary>
        /// Starting point
        /// </summary>
        protected Point initPoint;

        public OptimizerIndividual(int maxFunctionEvals_, int maxIter_): 
            base(maxFunctionEvals_)
        {
            maxIter = maxIter_;
        }

        public override void SetInitialPoint(double[] initPoint_)
        {
            initPoint = new Point(initPoint_);
        }

        public override void SetInitialPopulation(double[][] initPopulation_)
        {
            // Only the first row is used; the rest of the population is ignored.
            SetInitialPoint(initPopulation_[0]);
        }

        public override void Initialize(Fitness f, bool enforceConstraint = true)
        {

            ResetRandomSequence();

            // Search for an admissible first point
            int maxSearch = 1000000;
            int j;
            for (j = 0; j < maxSearch; j++)
            {
                // The first pass tests the given point unless RandomInit is set; later passes draw
                // from the initialization range, so SetInitializationRange must be called whenever
                // the given point may fail the constraint.
                if (RandomInit || (j != 0)) // Skip first iteration
                {
                    initPoint = DrawPoint();
                }
                else
                {
                    if (initPoint.Coordinate.Length == 0)
                        throw new Exception("Initial point must be given in individual-based optimizer");
                }

                // Check constraint and break
                if (!enforceConstraint || f.ConstraintSatisfied(initPoint.Coordinate)) 
                    break;
                // else look for another point ...
            }

            if (j >= maxSearch)
                throw new Exception("Unable to initialize in individual-based optimizer");
        }
        protected override bool Termination(Fitness f, int i)
        {
            bool term = base.Termination(f, i);
            // Strict comparison: a loop starting at 0 still runs i equal to maxIter.
            if (i > maxIter)
            {
                term = true;
            }
            return term;
        }
    }
}
