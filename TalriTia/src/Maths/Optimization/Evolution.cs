using System;
using System.Linq;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Genetic (Evolutionary) Algorithm
    /// </summary>
    public class Evolution: OptimizerPopulation
    {
        /// <summary>
        /// A generational GA assembled from pluggable operators. SetComponents must be called
        /// before Minimize, or the operator fields are null.
        /// </summary>
        private int nOffsprings;
        private Selection selection;
        private CrossOver crossOver;
        private Mutation mutation;
        private Replacement replacement;
        private int nReproducers;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxFunctionEvals_"></param>
        /// <param name="nGenerations_"></param>
        /// <param name="nPopulation_"></param>
        /// <param name="nOffsprings_"></param>
        public Evolution(int maxFunctionEvals_, int nGenerations_, int nPopulation_,
            int nOffsprings_):
            base(maxFunctionEvals_, nGenerations_, nPopulation_)
        {
            nOffsprings = nOffsprings_;
            // As many members are selected for reproduction as offspring are wanted.
            nReproducers = nOffsprings;
        }

        public override Point Minimize(Fitness f)
        {
            // Initialize population
            Initialize(f);

            // Best and best ever points at end of each generation - Single popolation model
            best = SelectBestPoint(population);
            bestEver = best.Copy();

            // Create new list of records and fill in the first one (original point)
            recordList.Clear();
            recordList.Add(new Record(f.Evals, bestEver.Fitness));

            // Main Iteration Loop
            // New offsprings will be always generated
            // A generation is one loop in the "for" cycle below
            // f.CalledTimes, the number of calls to the fitness function, is updated
            // not in every generation, but just when a new offspring is generated
            Point[] offsprings;
            // The order is selection, then crossover, then mutation, then replacement. Crossover
            // builds new coordinate arrays, mutation changes them in place, and replacement
            // evaluates them, so fitness is computed only on final coordinates.
            for (int g = 1; !Termination(f, g); g ++)
            {
                // Select individuals to be reproduced in this generation
                selection.Select(population, out offsprings, nReproducers);
                
                // Generate offsprings
                crossOver.Cross(ref offsprings, nOffsprings);
                
                // Mutate offsprings
                mutation.Mutate(ref offsprings, g);

                // Select members of new population
                replacement.Replace(ref offsprings, ref population, f);

                // Update details of optimizer
                best = SelectBestPoint(population);
                if (best.Fitness < bestEver.Fitness)
                {
                    bestEver = best.Copy();
                    recordList.Add(new Record(f.Evals, bestEver.Fitness));
                }
            }

            // At termination, update the f function evaluation counter
            FunctionEvals = f.Evals;

            return best.Copy();
        }
        /// <summary>
        /// Set the components of the optimizer
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        /// <param name="m"></param>
        /// <param name="r"></param>
        public void SetComponents(Selection s, CrossOver c, Mutation m, Replacement r)
        {
            selection = s;
            crossOver = c;
            mutation = m;
            replacement = r;
        }
    }
}
