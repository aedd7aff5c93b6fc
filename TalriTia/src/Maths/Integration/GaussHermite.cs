/*
 * Gauss-Hermite quadrature with n points: Integrate evaluates f at the nodes and returns the
 * weighted sum. Nodes and weights come from fixed tables for n = 2, 3, 4 and 8. Otherwise Generate
 * finds the roots of the degree-n Hermite polynomial by Newton's method. The nodes depend on n
 * alone; a and b only decide the equal-bounds and swapped-bounds cases.
 */
using System;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Integration
{
    public class GaussHermite : Integrator
    {
        private int n;

        public GaussHermite(int n_)
        {
            n = n_;

            if (n <= 0)
            {
                throw new Exception("Number of points <= 0 in Gauss-Hermite integration");
            }

            n = n < 198 ? n : 198;
        }

        public override double Integrate(Function f, double a, double b)
        {
            if (DoubleExtension.EqualTo(a, b, 1.0e-10))
            {
                return 0.0;
            }

            // Swapped bounds recurse with the order restored and the sign flipped.
            if (b < a)
            {
                return -Integrate(f, b, a);
            }

            // Tables or Generate run again on every call; nothing is cached.
            Values(out double[] abscissas, out double[] weights, n);

            double[] functionValues = new double[n];

            for (int i = 0; i < n; i++)
            {
                functionValues[i] = f.Value(abscissas[i]);
            }

            return VectorAlgebra.InnerProduct(functionValues, weights);
        }

        private void Generate(out double[] abscissas, out double[] weights, int n)
        {
            double tol = 1.0e-15;

            abscissas = new double[n];
            weights = new double[n];

            // The orthonormal recurrence starts from π^(−1/4). After the inner loop, p1 is the
            // normalized degree-n polynomial and p2 the degree n−1 one.
            double pimach = 1.0 / Math.Sqrt(Math.Sqrt(Math.PI));
            double z = 0.0, pp = 0.0;

            double p1, p2, p3;

            // Roots are symmetric about zero, so only the m = ceil(n/2) non-negative ones are
            // solved, largest first, and then mirrored. For odd n the last root is zero, and both
            // writes hit the middle slot.
            int m = (n + 1) / 2;

            for (int i = 0; i < m; i++)
            {
                if (i == 0)
                {
                    // Starting guesses: a closed-form estimate for the largest root, a correction
                    // from it for the second root, and for later roots extrapolation from the two
                    // previous roots.
                    z = Math.Sqrt((double)(2 * n + 1)) - 1.85575001 * Math.Pow((double)(2 * n + 1), -0.16666999);
                }
                else if (i == 1)
                {
                    z = z - 1.14001 * Math.Pow((double)n, 0.425999) / z;
                }
                else if (i == 2)
                {
                    z = 1.86002 * z - 0.86002 * abscissas[0];
                }
                else if (i == 3)
                {
                    z = 1.91001 * z - 0.91001 * abscissas[1];
                }
                else
                {
                    z = 2.0 * z - abscissas[i - 2];
                }

                int its;

                for (its = 0; its < 20; its++)
                {
                    p1 = pimach;
                    p2 = 0.0;

                    for (int j = 0; j < n; j++)
                    {
                        p3 = p2;
                        p2 = p1;

                        // Three-term recurrence of the orthonormal polynomials, advancing from
                        // degree j to j + 1.
                        p1 = z * Math.Sqrt(2.0 / (j + 1)) * p2 - Math.Sqrt((double)j / (j + 1)) * p3;
                    }

                    // Derivative of the degree-n polynomial, taken from the degree n−1 one; it
                    // serves as the Newton slope and feeds the weight.
                    pp = Math.Sqrt(2.0 * n) * p2;

                    double temp = z;
                    z = temp - p1 / pp;

                    // Converged when the step is below tol, or equal to it within 1e-13.
                    if (Math.Abs(z - temp) < tol || DoubleExtension.EqualTo(tol, Math.Abs(z - temp), 1.0e-13))
                        break;
                }

                // its reaches 20 only if all 20 Newton steps ran without passing the test, which
                // raises an exception.
                if (its >= 20)
                {
                    throw new Exception("Too many iterations in Gauher");
                }

                abscissas[i] = z; 
                abscissas[n - 1 - i] = -z;

                // Weight 2/pp² at the root, shared by its mirror image.
                weights[i] = 2.0 / (pp * pp); 
                weights[n - 1 - i] = weights[i];
            }
        }

        private void Values(out double[] abscissas, out double[] weights, int n)
        {
            abscissas = new double[n];
            weights = new double[n];

            // Counts 2, 3, 4 and 8 use the tables below. Other counts go to Generate.
            if (n == 2)
            {
                abscissas[0] = 0.7071067811865475;
                weights[0] = 0.8862269254527575;

                abscissas[1] = -0.7071067811865475;
                weights[1] = 0.8862269254527575;
            }
            else if (n == 3)
            {
                abscissas[0] = 1.224744871391589;
                weights[0] = 0.29540897515091946;

                abscissas[1] = 0.0;
                weights[1] = 1.1816359006036772;

                abscissas[2] = -1.224744871391589;
                weights[2] = 0.29540897515091946;
            }
            else if (n == 4)
            {
                abscissas[0] = 1.6506801238857844;
                weights[0] = 0.08131283544724506;

                abscissas[1] = 0.5246476232752904;
                weights[1] = 0.8049140900055124;

                abscissas[2] = -0.5246476232752904;
                weights[2] = 0.8049140900055124;

                abscissas[3] = -1.6506801238857844;
                weights[3] = 0.08131283544724506;
            }
            else if (n == 8)
            {
                abscissas[0] = 2.930637420257244;
                weights[0] = 0.00019960407221136764;

                abscissas[1] = 1.9816567566958427;
                weights[1] = 0.01707798300741346;

                abscissas[2] = 1.1571937124467802;
                weights[2] = 0.20780232581489172;

                abscissas[3] = 0.38118699020732216;
                weights[3] = 0.661147012558241;

                abscissas[4] = -0.38118699020732216;
                weights[4] = 0.661147012558241;

                abscissas[5] = -1.1571937124467802;
                weights[5] = 0.20780232581489172;

                abscissas[6] = -1.9816567566958427;
                weights[6] = 0.01707798300741346;

                abscissas[7] = -2.930637420257244;
                weights[7] = 0.00019960407221136764;
            }
            else
            {
                Generate(out abscissas, out weights, n);
            }
        }
    }
}
