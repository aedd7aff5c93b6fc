using System;
using System.Collections.Generic;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Select the best n, among parents and offsprings, to serve a population
    /// </summary>
    public class Elitism: Replacement
    {
        public Elitism(): base()
        { }

        /// <summary>
        /// Evaluates every offspring, which costs nOffsprings evaluations per generation. It then
        /// keeps the nParents best of parents and offspring combined, so the best member is never
        /// lost.
        /// </summary>
        public override void Replace(ref Point[] offsprings, ref Point[] parents, Fitness f)
        {
            int nOffsprings = offsprings.Length;
            int nParents = parents.Length;

            // Update offsprings fitness
            for (int i = 0; i < nOffsprings; i++)
                offsprings[i].Fitness = f.Value(offsprings[i].Coordinate);

            // Create a list of parents and offsprings. List is preferred to arrays since
            // the dimensions of the two are not known
            List<Point> all = new List<Point>(parents.Copy());
            for (int i = 0; i < nOffsprings; i++)
                all.Add(offsprings[i]);

            // Sort all
            all.Sort();

            // Return the best nParents out of nParents + nOffsprings
            Point[] newParents = new Point[nParents];
            for (int i = 0; i < nParents; i++)
                newParents[i] = all[i];
            parents = newParents.Copy();
        }
    }
}
