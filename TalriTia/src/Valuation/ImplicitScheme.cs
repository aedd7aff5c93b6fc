/*
 * Advances a one-factor grid by one implicit step. The unknown interior values newV[1..nx-1] solve
 * a tridiagonal system with 1-q on the diagonal, -p and -r off it, and the old values on the
 * right-hand side. The two overloads differ only in whether drift and discount are one number or
 * one value per node.
 */
using TalriTia.Maths.Solvers;

namespace TalriTia.Valuation
{
    public class ImplicitScheme : PDEScheme1F
    {
        public ImplicitScheme(bool backward_ = true) : base(backward_)
        {
        }
        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double drift, double disc, int k)
        {
            double p, q, r;
            // The system has nx-1 rows, and row j stands for grid node j+1.
            double[] lowerDiagonal = new double[nx - 1];
            double[] diagonal = new double[nx - 1];
            double[] upperDiagonal = new double[nx - 1];
            double[] rhs = new double[nx - 1];
            for (int j = 0; j < nx - 1; j++)
            {
                TrinomialCoefficients(out p, out q, out r, ito[j + 1], drift, disc);

                diagonal[j] = 1.0 - q;
                if (j == 0)
                {
                    // newV[0] must already hold this step's lower boundary value; since it is
                    // known, p times it moves to the right-hand side and the row has no lower
                    // entry.
                    rhs[j] = oldV[j + 1] + p * newV[j];
                    lowerDiagonal[j] = 0.0;
                    upperDiagonal[j] = -r;
                }
                else if (j == nx - 2)
                {
                    // The upper boundary newV[nx] is handled the same way; for example, with nx=4,
                    // row 2 is node 3 and uses newV[4].
                    rhs[j] = oldV[j + 1] + r * newV[j + 2];
                    lowerDiagonal[j] = -p;
                    upperDiagonal[j] = 0.0;
                }
                else
                {
                    rhs[j] = oldV[j + 1];
                    lowerDiagonal[j] = -p;
                    upperDiagonal[j] = -r;
                }
            }
            TriDiagonal system = new TriDiagonal();
            double[] tmp = new double[nx - 1];
            system.Solve(lowerDiagonal, diagonal, upperDiagonal, rhs, out tmp);
            // Copies the solution into the interior nodes, leaving newV[0] and newV[nx] as they
            // were.
            for (int j = 0; j < nx - 1; j++) newV[j + 1] = tmp[j];
        }
        /// <summary>
        /// This builds the same system with drift and discount read at node j+1.
        /// </summary>
        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double[] drift, double[] disc, int k)
        {
            double p, q, r;
            double[] lowerDiagonal = new double[nx - 1];
            double[] diagonal = new double[nx - 1];
            double[] upperDiagonal = new double[nx - 1];
            double[] rhs = new double[nx - 1];
            for (int j = 0; j < nx - 1; j++)
            {
                TrinomialCoefficients(out p, out q, out r, ito[j + 1], drift[j + 1], disc[j + 1]);
                diagonal[j] = 1.0 - q;
                if (j == 0)
                {
                    rhs[j] = oldV[j + 1] + p * newV[j];
                    lowerDiagonal[j] = 0.0;
                    upperDiagonal[j] = -r;
                }
                else if (j == nx - 2)
                {
                    rhs[j] = oldV[j + 1] + r * newV[j + 2];
                    lowerDiagonal[j] = -p;
                    upperDiagonal[j] = 0.0;
                }
                else
                {
                    rhs[j] = oldV[j + 1];
                    lowerDiagonal[j] = -p;
                    upperDiagonal[j] = -r;
                }
            }
            TriDiagonal system = new TriDiagonal();
            double[] tmp = new double[nx - 1];
            system.Solve(lowerDiagonal, diagonal, upperDiagonal, rhs, out tmp);
            for (int j = 0; j < nx - 1; j++) newV[j + 1] = tmp[j];
        }
    }
}
