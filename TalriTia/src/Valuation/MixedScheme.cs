/*
 * Advances one time step on a one-factor grid by blending an explicit and an implicit use of the
 * same three-point operator, then solves the resulting tridiagonal system for the interior nodes.
 * Coefficients come from the base class's TrinomialCoefficients, so SetSize must have run first.
 * The two Evolve overloads differ only in whether drift and discount are scalars or per-node
 * arrays, and both leave the boundary values in newV as they are.
 */
using TalriTia.Maths.Solvers;

namespace TalriTia.Valuation
{
    public class MixedScheme : PDEScheme1F
    {
        /// <summary>
        /// Weights the oldV terms, while the newV side uses oneMinusTheta, so 0 gives a fully
        /// implicit step, 0.5 an even split, and 1 leaves only the diagonal 1 on the left.
        /// </summary>
        private double theta;                // Ratio of fully implicit and Crank-Nicolsen
        private double oneMinusTheta;        // 1.0 - theta (save computing time)

        // Class constructor
        public MixedScheme(double theta_, bool backward_ = true)
            : base(backward_)
        {
            theta = theta_;
            oneMinusTheta = 1.0 - theta;
        }
        
        /// <summary>
        /// Unknowns are interior nodes 1..nx-1 (nx-1 rows). newV[0] and newV[nx] must hold boundary
        /// values before the call, so newV, oldV and ito need at least nx+1 entries. No time-step
        /// length appears here, so any such scaling has to be carried by ito, drift and disc.
        /// </summary>
        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double drift, double disc, int k)
        {
            double alpha, beta, gamma;
            double[] a = new double[nx - 1];
            double[] b = new double[nx - 1];
            double[] c = new double[nx - 1];
            double[] d = new double[nx - 1];

            for (int j = 0; j < nx - 1; j++)
            {
                // Row j is grid node j + 1, so ito is read at node j + 1.
                TrinomialCoefficients(out alpha, out beta, out gamma, ito[j + 1], drift, disc);
                
                // With theta = 0.5 and beta = -2, b = 1 + 0.5*2 = 2, while the oldV centre weight
                // 1 + 0.5*(-2) becomes 0.
                b[j] = 1.0 - oneMinusTheta * beta;

                // The first row has no sub-diagonal, and the known boundary value newV[0] is moved
                // to the right-hand side.
                if (j == 0)
                {
                    d[j] = theta * alpha * oldV[j] + (1.0 + theta * beta) * oldV[j + 1] + theta * gamma * oldV[j + 2]
                        + oneMinusTheta * alpha * newV[j];
                    a[j] = 0.0;
                    c[j] = -oneMinusTheta * gamma;
                }
                else if (j == nx - 2)
                {
                    // The last row likewise carries the boundary value newV[nx] to the right-hand
                    // side and drops its super-diagonal.
                    d[j] = theta * alpha * oldV[j] + (1.0 + theta * beta) * oldV[j + 1] + theta * gamma * oldV[j + 2]
                        + oneMinusTheta * gamma * newV[j + 2];
                    a[j] = -oneMinusTheta * alpha;
                    c[j] = 0.0;
                }
                else
                {
                    d[j] = theta * alpha * oldV[j] + (1.0 + theta * beta) * oldV[j + 1] + theta * gamma * oldV[j + 2];
                    a[j] = -oneMinusTheta * alpha;
                    c[j] = -oneMinusTheta * gamma;
                }
            }

            TriDiagonal linearSystem = new TriDiagonal();
            double[] v = new double[nx - 1];
            
            linearSystem.Solve(a, b, c, d, out v);
            
            // Only interior entries are overwritten, and the caller's array is filled in place
            // rather than replaced.
            for (int j = 0; j < nx - 1; j++)
                newV[j + 1] = v[j];
        }

        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double[] drift, double[] disc, int k)
        {
            double alpha, beta, gamma;
            double[] a = new double[nx - 1];
            double[] b = new double[nx - 1];
            double[] c = new double[nx - 1];
            double[] d = new double[nx - 1];

            for (int j = 0; j < nx - 1; j++)
            {
                // Same system as the scalar overload, but drift and disc vary per node and are
                // indexed like ito.
                TrinomialCoefficients(out alpha, out beta, out gamma, ito[j + 1], drift[j + 1], disc[j + 1]);

                b[j] = 1.0 - oneMinusTheta * beta;

                if (j == 0)
                {
                    d[j] = theta * alpha * oldV[j] + (1.0 + theta * beta) * oldV[j + 1] + theta * gamma * oldV[j + 2]
                        + oneMinusTheta * alpha * newV[j];
                    a[j] = 0.0;
                    c[j] = -oneMinusTheta * gamma;
                }
                else if (j == nx - 2)
                {
                    d[j] = theta * alpha * oldV[j] + (1.0 + theta * beta) * oldV[j + 1] + theta * gamma * oldV[j + 2]
                        + oneMinusTheta * gamma * newV[j + 2];
                    a[j] = -oneMinusTheta * alpha;
                    c[j] = 0.0;
                }
                else
                {
                    d[j] = theta * alpha * oldV[j] + (1.0 + theta * beta) * oldV[j + 1] + theta * gamma * oldV[j + 2];
                    a[j] = -oneMinusTheta * alpha;
                    c[j] = -oneMinusTheta * gamma;
                }
            }

            TriDiagonal linearSystem = new TriDiagonal();
            double[] v = new double[nx - 1];

            linearSystem.Solve(a, b, c, d, out v);

            for (int j = 0; j < nx - 1; j++)
                newV[j + 1] = v[j];
        }
    }
}
