using TalriTia.Maths;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Solvers
{
    /// <summary>
    /// Fits parameters p so that y is approximately the sum of p[i]*F[i](x) over all points.
    /// </summary>
    public interface LeastSquaresSolver
    {
        /// <summary>
        /// Return a solution found using a least squares method.
        /// </summary>
        void Regress(out double[] parameters, double[][] X, double[] Y, RegressionFunction[] F);
    }
}
