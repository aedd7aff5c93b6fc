/*
 * A candidate solution pairing coordinates with a fitness value, ordered by fitness so Sort and
 * Min put the lowest fitness first.
 */
using System;

namespace TalriTia.Maths.Optimization
{
    public class Point : IComparable<Point>
    {
        private const double maxFitness = double.MaxValue;
        /// <summary>
        /// Leaves Coordinate null and Fitness at 0, which ranks ahead of any positive fitness.
        /// </summary>
        public Point() { }
        /// <summary>
        /// Fitness defaults to double.MaxValue, so unevaluated points rank after evaluated ones.
        /// </summary>
        public Point(double[] c, double f = maxFitness)
        {
            Coordinate = c.Copy();
            Fitness = f;
        }
        /// <summary>
        /// Coordinate array
        /// </summary>
        public double[] Coordinate { get;  set; }
        /// <summary>
        /// Coordinate fitness
        /// </summary>
        public double Fitness { get;  set; }
        public int CompareTo(Point otherPoint)
        {
            var otherFitness = otherPoint.Fitness;
            if (Fitness < otherFitness)
                return -1;
            else if (Fitness == otherFitness)
                return 0;
            else
                return 1;
        }
        public Point Copy()
        {
            return new Point(Coordinate, Fitness);
        }
    }
}
