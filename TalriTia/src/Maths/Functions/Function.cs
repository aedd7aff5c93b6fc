using System;

namespace TalriTia.Maths.Functions
{
    /// <summary>
    /// Base class for all functions in all dimensions
    /// </summary>
    public abstract class Function
    {
        /// <summary>
        /// One-dimensional subclasses override this method. The array overload forwards only x[0].
        /// </summary>
        public virtual double Value(double x)
        { throw new Exception("Call to wrong operator"); }

        public virtual double Value(double[] x)
        { return Value(x[0]); }

        protected Function()
        { }
    }
}
