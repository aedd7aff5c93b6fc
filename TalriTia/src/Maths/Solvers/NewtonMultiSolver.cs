/*
 * Finds a root of n functions with Newton's method. Each iteration evaluates the functions and the
 * Jacobian entries at the current point, solves J dx = -F by LU, and adds dx. Solve always starts
 * from the constructor's guess. It returns the last point even when maxIter runs out without
 * either test being met.
 */
using TalriTia.Maths.Functions;
using TalriTia.Maths.Algebra;


namespace TalriTia.Maths.Solvers
{
    // NRiC 9.6: Newton-Raphson method for non-linear systems
    public class NewtonMultiSolver
    {
        private int maxIter;    // maximum iterations
        private double[] x;     // initial guess/working space
        private double tolx;    // algorithm convergence threshold
        private double tolf;    // function convergence threshold

        public NewtonMultiSolver(int maxIter_, double[] x_,
                                 double tolx_, double tolf_)
        {
            maxIter = maxIter_;
            x = ArrayExtension.Copy(x_);
            tolx = tolx_;
            tolf = tolf_;
        }
        public double[] Solve(Function[] functions,
                              Function[][] Jacobian)
        {

            int n = x.Length;
            // check sizes
            if (functions.Length != n ||
                Jacobian.Length != n ||
                Jacobian[0].Length != n
            )
            {
                // Only the length of the first Jacobian row is checked.
                throw new System.Exception("Invalid sizes in non-linear Newton algorithm");
            }

            double[] deltaX = new double[n];
            double[] rhs = new double[n];
            double[] F = new double[n];
            double[][] jacobian = NestedArrayExtension.SetSize(new double[n][], n);

            // deltaX holds the current point, not the step; the step is held in rhs.
            deltaX = ArrayExtension.Copy(x);    // initialize deltaX to guess

            LUSolver lus = new LUSolver();

            // main loop
            for (int k = 0; k < maxIter; k++)
            {
                int i, j;
                for (i = 0; i < n; i++)
                {
                    F[i] = functions[i].Value(deltaX);
                    for (j = 0; j < n; j++)
                    {
                        jacobian[i][j] = Jacobian[i][j].Value(deltaX);
                    }
                }

                // check convergence of F(x)
                double sum = 0.0;
                int ii;
                for (ii = 0; ii < n; ii++) sum += System.Math.Abs(F[ii]);
                // The test sums absolute values and runs before any step, so a guess already
                // within tolf is returned unchanged.
                if (sum < tolf) break;

                // solve linear system j.deltax = -F(x)
                for (int ii2 = 0; ii2 < n; ii2++) rhs[ii2] = -F[ii2];
                double[] deltaX2;
                lus.Solve(jacobian, rhs, out deltaX2);
                rhs = ArrayExtension.Copy(deltaX2);

                // update solution
                double delta = 0.0;
                for (int ii3 = 0; ii3 < n; ii3++)
                {
                    delta += System.Math.Abs(rhs[ii3]);
                    // Example: f(x) = x^2 - 2 from x = 1 gives F = -1, J = 2 and a step of 0.5, so
                    // the next point is 1.5.
                    deltaX[ii3] += rhs[ii3];
                }

                // convergence test
                if (delta < tolx) break;
            }

            return deltaX;
        }
    }

}
