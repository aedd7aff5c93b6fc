using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Solvers
{
    /// <summary>
    /// Fitted parameters come back through the out argument, not a return value.
    /// </summary>
    public interface LeastSquaresSolver
    {
        void Regress( out double[] parameters, double[][] X, double[] Y, RegressionFunction[] F );
    }

    public interface LinearSystemSolver
    {
        void Solve( double[][] A, double[] y, out double[] x );
    }
}
