using System;
using System.Linq;
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Base for optimizers that evolve a whole population. SetInitialPoint or SetInitialPopulation
    /// must be called even with RandomInit, because Initialize reads initPopulation.Length.
    /// </summary>
    public abstract class OptimizerPopulation : Optimizer
    {
        /// <summary>
        /// Number of optimization generations (population based) or iterations (individual-based)
        /// </summary>
        protected int nGenerations;
        /// <summary>
        /// Dimension of population 
        /// </summary>
        protected int nPopulation;
        /// <summary>
        /// Initial population. This is handed over from outside
        /// </summary>
        protected Point[] initPopulation;
        /// <summary>
        /// Population object
        /// </summary>
        protected Point[] population;
        /// <summary>
        /// Pseudo * Sequence used to generate numbers in function
        /// Minimize
        /// </summary>
        protected MersenneTwister prn;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxFunctionEvals_"></param>
        /// <param name="nGenerations_"></param>
        /// <param name="nPopulation_"></param>
        public OptimizerPopulation(int maxFunctionEvals_, int nGenerations_,
            int nPopulation_): base(maxFunctionEvals_)
        {
            nGenerations = nGenerations_;
            nPopulation = nPopulation_;
            population = new Point[nPopulation];
            // Reset together with initDrawer, so repeated runs reproduce the same random choices.
            prn = new MersenneTwister(1, (uint)1, 1);
        }
        protected override void ResetRandomSequence()
        {
            base.ResetRandomSequence();
            prn.Initialize();
        }
        /// <summary>
        /// Initialize population for population-based optimizers
        /// </summary>
        /// <param name="f"></param>
        public override void Initialize(Fitness f, bool enforceConstraint = true)
        {
            // Reset random number generator
            ResetRandomSequence();

            // Search for an admissible point within maxSearch trials
            int maxSearch = 1000000, i, j;
            int nGiven = initPopulation.Length;
            // i counts trials and j counts accepted members. A rejected trial leaves j unchanged,
            // so the next trial overwrites that slot. Given points beyond nPopulation are ignored.
            for (i = 0, j = 0; (i < maxSearch) && (j < nPopulation); i++)
            {
                if ((i < nGiven) && (!RandomInit))
                {
                    // Given points are placed without copying, so the same Point object sits in
                    // both arrays.
                    population[j] = initPopulation[i];
                }
                else
                {
                    population[j] = DrawPoint();
                }
                 
                // Check constraint and break
                if (!enforceConstraint || f.ConstraintSatisfied(population[j].Coordinate))
                {
                    // Each accepted member is evaluated, so initialization costs nPopulation
                    // evaluations.
                    population[j].Fitness = f.Value(population[j].Coordinate);
                    j++;
                    // If less than nPopulation were found, keep looking
                }
            }
            if ((i >= maxSearch) || (j < nPopulation))
                throw new Exception("Unable to initialize population-based optimizer");
        }
        protected override bool Termination(Fitness f, int i)
        {
            bool term = base.Termination(f, i);
            // Generation counters start at 1, so nGenerations generations run.
            if (i > nGenerations)
            {
                term = true;
            }
            return term;
        }
        public override void SetInitialPoint(double[] initPoint_)
        {
            // A single start becomes a population of one. The remaining members are drawn from the
            // range.
            double[][] init = new double[1][];
            init[0] = initPoint_.Copy();
            SetInitialPopulation(init);
        }
        public override void SetInitialPopulation(double[][] initPopulation_)
        {
            int n = initPopulation_.Length;
            initPopulation = new Point[n];
            for (int i = 0; i < n; i++)
                initPopulation[i] = new Point(initPopulation_[i]);
        }
        public Point[] GetPopulation()
        {
            return population.Copy();
        }
    }
}
