/*
 * Base for one-dimensional solvers: Solve returns x with f(x) = fY, and subclasses count
 * evaluations in functionEvals.
 */
using TalriTia.Maths;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Solvers
{
    public abstract class FunctionSolver
    {
        protected int functionEvals;

        // Target functiom, target value.
        abstract public double Solve(Function f, double fY);

        public int FunctionEvals()
        {
            return functionEvals;
        }
    }
}
