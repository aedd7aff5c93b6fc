/*
 * Draws members uniformly at random with replacement, so one point can appear several times.
 */
using System;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Uniform random selection
    /// </summary>
    public class SelectUniform: Selection
    {
        public SelectUniform ()
        { }

        public override void Select(Point[] population, out Point[] offsprings, int nOffsprings)
        {
            // Array dimension
            ulong nPopulation = (ulong)population.Length; 

            offsprings = new Point[nOffsprings];
            // Select 
            for (int i = 0; i < nOffsprings; i++)
            {
                // Entries share the population's Point objects; an empty population makes the
                // modulo divide by zero.
                offsprings[i] = population[prn.NextInt () % nPopulation];
            }
        }
    }
}
