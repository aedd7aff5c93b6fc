/*
 * Advances a one-factor grid by one explicit step: each interior node's new value is a weighted
 * sum of its old value and its two old neighbours, with weights from TrinomialCoefficients.
 */
using TalriTia.Maths.Solvers;

namespace TalriTia.Valuation
{
    public class ExplicitScheme : PDEScheme1F
    {
        public ExplicitScheme(bool backward_ = true) : base(backward_)
        {
        }
        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double drift, double disc, int k)
        {
            double p, q, r;
            // Only nodes 1 to nx-1 are written, so newV[0] and newV[nx] must be set elsewhere.
            for (int j = 1; j < nx; j++)
            {
                TrinomialCoefficients(out p, out q, out r, ito[j], drift, disc);
                newV[j] = p * oldV[j - 1] + (1.0 + q) * oldV[j] + r * oldV[j + 1];
            }
        }
        /// <summary>
        /// This is the same stencil, with drift and discount read per node.
        /// </summary>
        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double[] drift, double[] disc, int k)
        {
            double p, q, r;
            for (int j = 1; j < nx; j++)
            {
                TrinomialCoefficients(out p, out q, out r, ito[j], drift[j], disc[j]);
                newV[j] = p * oldV[j - 1] + (1.0 + q) * oldV[j] + r * oldV[j + 1];
            }
        }
    }
}
