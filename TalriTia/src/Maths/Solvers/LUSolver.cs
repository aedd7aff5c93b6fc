/*
 * Solves A x = y by building an LUDecomposition of A on every call and passing y to its Solve.
 */
using TalriTia.Maths.Algebra;

namespace TalriTia.Maths.Solvers
{
    #region LU Solver

    // solver based on LU decomposition
    //
    public class LUSolver : LinearSystemSolver
    {
        public void Solve(double[][] A, double[] y, out double[] x)
        {
            LUDecomposition lud = new LUDecomposition(A);
            lud.Solve(y, out x);
        }
    }

    #endregion
}
