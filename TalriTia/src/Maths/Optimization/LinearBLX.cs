using System;

namespace TalriTia.Maths.Optimization
{
    #region Example
    /// <summary>
    /// C.R. Houck R., A genetic algorithm for function optimization: a MATLAB
    /// implementation, NCSU-IE TR 95-09.
    /// NOTE: use nToSelect > 2 and nToProduce > 2 to use linear combination of all
    /// nToSelect
    /// </summary>
    #endregion
    public class LinearBLX: CrossOver
    {
        double alpha;
        public LinearBLX(Selection selection_, int nToSelect_ = 2, int nToProduce_ = 2,
            double alpha_ = 0.5) : base(selection_, nToSelect_, nToProduce_)
        {
            alpha = alpha_;
        }

        /// <summary>
        /// Uses only the first two parents. One draw per child is shared by all coordinates, so
        /// each child lies on the line through the parents, extended alpha beyond each end.
        /// </summary>
        protected override void Cross(ref Point[] population)
        {
            if (population.Length < 2)
                throw new Exception("Linear BLX crossover requires 2 parents");

            // Dimension
            int dim = population[0].Coordinate.Length;

            // Storage for new Point
            Point[] offspring = new Point[nToProduce];

            // Iterate over number of offsprings
            for (int i = 0; i < nToProduce; i++)
            {
                // With alpha 0.5 and parents (0,0) and (2,4), x = 0.5 gives (1,2) and x = 0.75
                // gives (2,4).
                var x = prn.NextReal(); // Note: one x a time
                // Get two points
                double[] coordinate = new double[dim];
                for (int j = 0; j < dim; j++)
                {
                    var lBound = population[0].Coordinate[j];
                    var uBound = population[1].Coordinate[j];
                    coordinate[j] = lBound + (uBound - lBound) *
                        (-alpha + (1 + 2 * alpha) * x);
                }
                offspring[i] = new Point(coordinate);
            }

            // Use reference to return data to calling environment
            population = offspring.Copy();
        }
    }
}
