/*
 * Base class for default intensities that return survival probabilities between two indices of the
 * grid passed to SetTimeGrid. The array overload calls the scalar one once per state value, and
 * derived classes may override it to fill all values in one pass.
 */
using System.Linq;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;

namespace TalriTia.Valuation
{
    public abstract class DefaultIntensity
    {
        // This methods needs to be over-ridable to compute all PricingGrid simultaeously
        public virtual void SurvivalProbability(out double[] dp, int @from, int to, double[] X)
        {
            int nX = X.Length;
            dp = new double[nX];
            for (int i = 0; i < nX; i++)
                dp[i] = SurvivalProbability(from, to, X[i]);
        }

        /// <summary>
        /// from and to are indices into the grid last passed to SetTimeGrid.
        /// </summary>
        public abstract double SurvivalProbability(int @from, int to, double X);

        public abstract void SetTimeGrid(double[] tGrid);
    }
}
