using System;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// 3D distribution
    /// </summary>
    public abstract class Distribution3D
    {
        /// <summary>
        /// 3D density
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        /// <returns>Density</returns>
        public virtual double Density(double x, double y , double z)
        {
            // Default for distributions without a 3D density. Subclasses override only what they
            // support, and calling an unsupported member throws instead of returning a value.
            throw new Exception("3D density not supported");
        }
        /// <summary>
        /// 3D cumulative probability function
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        /// <returns>Cumulative distribution</returns>
        public virtual double Cumulative(double x, double y,double z)
        {
            throw new Exception("3D cumulative distribution function not supported");
        }
    }
}
