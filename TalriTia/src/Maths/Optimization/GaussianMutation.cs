/*
 * Mutates offspring in place by scaling each coordinate by one plus a normally distributed factor
 * whose spread decays exponentially with the generation number, separately for each coordinate.
 */
using System;
using TalriTia.Maths.Distributions;

namespace TalriTia.Maths.Optimization
{
    public class GaussianMutation : Mutation
    {
        private double[] stDev0;
        private double[] speed;

        // Dimension
        private int dim;
        public GaussianMutation(double [] stDev0_, double [] speed_)
        {
            // Copy input data
            stDev0 = stDev0_.Copy();
            speed = speed_.Copy();
            dim = stDev0.Length;

            // Check input parameters
            if (speed.Length != dim)
                throw new Exception("Wrong sizes in input of Gaussian Mutation");
        }

        public override void Mutate(ref Point[] offsprings, int generation)
        {
            int n = offsprings.Length;
            for (int i = 0; i < n; i++)
            {
                // Try mutation
                TryMutation(ref offsprings[i], generation);
            }
        }
        private void TryMutation(ref Point individual, int generation)
        {
            var normal = new NormalDistribution();

            // Indexes stDev0 and speed by j, so each point may have at most dim coordinates.
            for (int j = 0; j < individual.Coordinate.Length; j++)
            { 
                var x = prn.NextReal();
                var y = normal.CumulativeInverse(x); // Normal distribution
                var coordinate = individual.Coordinate[j];
                // The step is multiplicative, so a zero coordinate never moves. In generation 1
                // the spread is stDev0[j]; with stDev0 0.1, speed 0.5 and generation 3 it is
                // 0.1·e^-1 ≈ 0.037.
                individual.Coordinate[j] = coordinate * 
                    (1.0 + stDev0[j] * Math.Exp(-speed[j] * (generation - 1)) * y);
            }
        }
    }
}
