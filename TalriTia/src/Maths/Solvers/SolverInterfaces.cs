/*
 * Declares a solver contract that takes jagged matrix A and vector y and returns x.
 */
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Solvers
{
    public interface LinearSystemSolver
    {
        /// <summary>
        /// C# requires implementations to assign x before returning normally.
        /// </summary>
        void Solve( double[][] A, double[] y, out double[] x );
    }
}
