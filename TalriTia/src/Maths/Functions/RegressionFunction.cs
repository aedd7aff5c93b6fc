using TalriTia.Maths.Optimization;

namespace TalriTia.Maths.Functions
{
    /// <summary>
    /// Abstract class for regresssion functions
    /// </summary>
    public abstract class RegressionFunction: Function
    {
        protected int dimension;
        /// <summary>
        /// The number of leading components of x that Value reads.
        /// </summary>
        public RegressionFunction(int dimension_)
        {
            dimension = dimension_; ;
        }
    }
}
