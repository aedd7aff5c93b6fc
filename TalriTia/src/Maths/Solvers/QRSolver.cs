/*
 * Solves A x = y by building a QRDecomposition of A on every call and passing y to its Solve.
 */
using TalriTia.Maths.Algebra;

namespace TalriTia.Maths.Solvers
{
    #region QR Solver

    // solver based on QR decomposition
    //
    // NRiC 2.10
    public class QRSolver : LinearSystemSolver
    {
        public void Solve(double[][] A, double[] y, out double[] x)
        {
            QRDecomposition qrd = new QRDecomposition(A);
            qrd.Solve(y, out x);

        }

    }

    #endregion
}
