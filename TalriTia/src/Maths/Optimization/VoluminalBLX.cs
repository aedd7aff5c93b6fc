using System;
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    #region Example
    /// <summary>
    /// H. Haupt, D. Devore, C. Manning, and M.F. Beinert, "Voluminal Blend Crossover
    /// and Simulated Mutation for the Floating Point Genetic Algorithm," Proceedings of
    /// 1998 Joint Statistical Meetings, American Statistical Association, Sept. 13-17, 1998,
    /// Dallas, TX.
    /// </summary>
    #endregion
    public class VoluminalBLX: CrossOver
    {
        double alpha; 
        public VoluminalBLX(Selection selection_, int nToSelect_ = 2, int nToProduce_ = 2, 
            double alpha_ = 0.5):base (selection_, nToSelect_, nToProduce_)
        {
            alpha = alpha_;
        }

        /// <summary>
        /// Uses only the first two parents. Every coordinate of every child is drawn independently
        /// from the parents' interval, stretched by alpha times its width on each side.
        /// </summary>
        protected override void Cross(ref Point[] population)
        {
            if (population.Length < 2)
                throw new Exception("Voluminal BLX crossover requires 2 parents");

            // Dimension
            int dim = population[0].Coordinate.Length;

            // Storage for new Point
            Point[] offspring = new Point[nToProduce];

            // Storage of new coordinates
            double[][] coordinate = new double[nToProduce][].SetSize(dim);
            for (int j = 0; j < dim; j++)
            {
                double lBound = population[0].Coordinate[j];
                double uBound = population[1].Coordinate[j];
                for (int i = 0; i < nToProduce; i++)
                {
                    var x = prn.NextReal();
                    // With alpha 0.5 and parents 0 and 2, x = 0 gives -1 and x = 1 gives 3.
                    // Children can therefore fall outside both parents.
                    coordinate[i][j] = lBound + (uBound - lBound)
                        * (-alpha + (1 + 2 * alpha) * x);
                }
            }

            // Children keep the default maximum fitness until replacement evaluates them.
            for (int i = 0; i < nToProduce; i++)
                offspring[i] = new Point(coordinate[i]);

            // Use reference to return data to calling environment
            population = offspring.Copy();
        }
    }
}
