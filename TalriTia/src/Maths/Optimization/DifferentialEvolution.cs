using System;
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    #region Example
    /// <summary>
    /// Storn R. and K. Price, 1997, "Differential Evolution - A simple and efficient
    /// heuristic for global optimization over continuous spaces", 
    /// Journal of Global Optimization 11:341-359.
    /// </summary>
    #endregion

    public class DifferentialEvolution: OptimizerPopulation
    {
        /// <summary>
        /// Stochastic Gradient parameter, in interval 0 and 2 (optimal = 0.9) 
        /// </summary>
        private double F;
        /// <summary>
        /// Crossover probability
        /// </summary>
        private double CR;
        /// <summary>
        /// Classic DE. Each individual is challenged by a trial vector built from three other
        /// members, and the trial replaces it only if it is strictly better.
        /// </summary>
        public DifferentialEvolution(int maxFunctionEvals_, int nGenerations_, 
            int nPopulation_, double F_ = 0.9, double CR_ = 0.9):
            base(maxFunctionEvals_, nGenerations_, nPopulation_)
        {
            F = F_;
            CR = CR_;
            // Check input parameters
            if (nPopulation < 4)
                throw new Exception("Differential Evolution requires a minimum of 4 individuals in the population");
        }
        public override Point Minimize(Fitness f)
        {
            // Minimize function
            Initialize(f);

            // Dimension of the problem
            uint dim = (uint)population[0].Coordinate.Length;

            // Storage 
            Point[] offsprings = new Point[nPopulation];
            // Offspring slots are allocated once and reused every generation.
            for (int i = 0; i < nPopulation; i++)
                offsprings[i] = new Point();

            // Best and best ever points at end of each generation - Single popolation model
            best = SelectBestPoint(population);
            bestEver = best.Copy();

            // Create new list of records and fill in the first one (original point)
            recordList.Clear();
            recordList.Add(new Record(f.Evals, bestEver.Fitness));

            //Optimization loop
            // New offsprings will be always generated
            // A generation is one loop in the "for" cycle below
            // f.CalledTimes, the number of calls to the fitness function, is updated
            // not in every generation, but just when a new offspring is generated
            uint maxSearch = 1000000, nc = maxSearch;
            uint nr = (uint)nPopulation;
            // Starting at 1 and stopping above nGenerations gives exactly nGenerations
            // generations.
            for (int iter = 1; !Termination(f, iter); iter++)
            {
                // Generate nPopulation new vectors
                for (int i = 0; i < nPopulation; i++)
                {
                    // Select individuals as in Storn & Price
                    // Since in C# most of the variables are assumed integer, in the following
                    // statements conversion to uint is needed
                    uint m;
                    uint r1 = 0, r2 = 0, r3 = 0;
                    // Rejection sampling picks a member different from i. The nc cap turns an
                    // endless loop into an exception.
                    for (m = 0; m < nc; m++)
                    {
                        r1 = (prn.NextInt() % nr);
                        if (r1 != i) break;
                    }
                    if (m >= nc)
                        throw new Exception("Could not select individual in Differential Evolution");

                    for (m = 0; m < nc; m++)
                    {
                        r2 = (prn.NextInt() % nr);
                        if ((r2 != i) && (r2 != r1)) break;
                    }
                    if (m >= nc)
                        throw new Exception("Could not select individual in Differential Evolution");

                    for (m = 0; m < nc; m++)
                    {
                        r3 = (prn.NextInt() % nr);
                        if ((r3 != i) && (r3 != r1) && (r3 != r2)) break;
                    }
                    if (m >= nc)
                        throw new Exception("Could not select individual in Differential Evolution");

                    // Set a parameter that ensures at least one component from mutant
                    uint iParam = prn.NextInt() % dim;
                    // CR_ is drawn once per individual, not per coordinate. With CR 0.9, about 90%
                    // of trials take every coordinate from the mutant; otherwise only iParam does.
                    double CR_ = prn.NextReal();

                    // Generate new vectors
                    offsprings[i].Coordinate = new double[dim];
                    double newFit;
                    for (uint k = 0; k < dim; k++)
                    {
                        if ((CR_ <= CR) || (k == iParam))
                        {
                            // The mutant is x_r1 + F (x_r2 - x_r3). With 1, 3 and 2 and F 0.9 this
                            // gives 1.9.
                            offsprings[i].Coordinate[k] = population[r1].Coordinate[k] +
                                F * (population[r2].Coordinate[k] - population[r3].Coordinate[k]);
                        }
                        else
                        {
                            offsprings[i].Coordinate[k] = population[i].Coordinate[k];
                        }
                    }
                   
                    // Compute newFit and update storage (always beneficial)
                    newFit = f.Value(offsprings[i].Coordinate);
                    // Replacement happens in place during the generation, so later individuals in
                    // the same loop may draw already replaced members as r1 to r3. Ties keep the
                    // parent.
                    if (newFit < population[i].Fitness)
                    {
                        population[i] = new Point(offsprings[i].Coordinate, newFit);
                    }
                }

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
    }
}
