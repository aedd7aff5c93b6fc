using System;
using System.Collections.Generic;

namespace TalriTia.Maths.Optimization
{
    #region Example
    /// <summary>
    /// Simay C.L., G.W. Evans, and A. Alfa, 1994, "Design of a Facility Layout
    /// Using a Genetic Algorithm," Proceedings of the Fourth Industrial Engineering
    /// Research Conference, Institute of Industrial Engineers,Inc. Norcross, GA, 
    /// pp. 786-791.
    /// </summary>
    #endregion
    public class SelectRank: Selection
    {
        /// <summary>
        /// Exponent in rank selection
        /// </summary>
        double p;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_"></param>
        public SelectRank(double p_)
        {
            p = p_;
        }
        /// <summary>
        /// Rank-based selection with stochastic universal sampling. The returned points carry rank
        /// weights in Fitness, not their real fitness, so they must be re-evaluated downstream.
        /// </summary>
        public override void Select(Point[] population, out Point[] offsprings, int nOffsprings)
        {
            // Array dimension
            int nPopulation = population.Length;

            // Ranking
            List<Point> pop = new List<Point>(population.Copy());
            pop.Sort();
            double total = 0;
            for (int i = 0; i < nPopulation; i++)
            {
                // The weight is ((i+1)/n)^p, and the selection chance is proportional to its
                // inverse. With n 4 and p 1 the weights are 0.25, 0.5, 0.75 and 1, giving
                // probabilities of about 0.48, 0.24, 0.16 and 0.12.
                var rank = Math.Exp(p * Math.Log((double)(i + 1) / (double)nPopulation));
                pop[i].Fitness = rank;
                total += 1.0 / rank;
            }

            // Dumb cumulative distribution function
            double[] cumulative = new double[nPopulation + 1];
            cumulative[0] = 0;
            for (int i = 1; i < nPopulation + 1; i++)
                cumulative[i] = cumulative[i - 1] + 1.0 / (pop[i - 1].Fitness * total);

            // Useful 
            double step = 1.0 / nOffsprings;
            // A single random start and equally spaced pointers. With four offspring and x 0.3,
            // the pointers are 0.3, 0.55, 0.8 and 0.05 after wrapping.
            var x = prn.NextReal();

            // Select 
            offsprings = new Point[nOffsprings];
            int index;
            double xx = x;
            for (int i = 0; i < nOffsprings; i++)
            {
                if (xx > 1.0)
                    xx -= 1.0;
                index = cumulative.UpperBound(xx) - 1; // Copy previous element
                offsprings[i] = pop[index];
                xx += step;
            }
        }
    }
}
