/*
 * Solves A x = y by building an SVDecomposition of A on every call and passing y to its Solve
 * together with the threshold given at construction, which defaults to -1.0.
 */
using TalriTia.Maths.Algebra;

namespace TalriTia.Maths.Solvers
{
    #region SVD Solver

    // solver based on SVD decomposition
    //
    // NRiC 2.9
    public class SVDSolver : LinearSystemSolver
    {
        private double thresh;

        public SVDSolver(double thresh_=-1.0)
        {
            thresh = thresh_;
        }

        public void Solve(double[][] A, double[] y, out double[] x)
        {
            SVDecomposition svd = new SVDecomposition(A);
            svd.Solve(y, out x, thresh);
        }

    }

    #endregion
}
