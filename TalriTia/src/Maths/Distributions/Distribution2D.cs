using System;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// 2D distribution
    /// </summary>
    public abstract class Distribution2D
    {
        /// <summary>
        /// 2D density
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <returns>Density</returns>
        public virtual double Density(double x, double y)
        {
            // Subclasses override only the members they support. NormalDistribution2D overrides
            // Cumulative but not Density, so its Density reaches this throw.
            throw new Exception("2D density not supported");
        }
        /// <summary>
        /// 2D cumulative probability function
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <returns>Cumulative distribution</returns>
        public virtual double Cumulative(double x, double y)
        {
            throw new Exception("2D cumulative distribution function not supported");
        }
    }
}
