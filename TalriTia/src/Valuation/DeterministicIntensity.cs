/*
 * Constant-intensity survival: SetTimeGrid stores exp(-lambda·t) for each grid time, and both
 * overloads return the ratio at two indices, ignoring the state values.
 */
using System;
using System.Linq;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;

namespace TalriTia.Valuation
{
    public class DeterministicIntensity : DefaultIntensity
    {
        double lambda;
        double[] P;

        public DeterministicIntensity(double lambda_) { lambda = lambda_; }

        public override void SurvivalProbability(out double[] dp, int @from, int to,double[] X)
        {
            // Every state gets the same value; e.g. lambda 0.02 from t=1 to t=3 gives
            // exp(-0.06)/exp(-0.02) = exp(-0.04) ≈ 0.961. SetTimeGrid must run first.
            dp = new double[X.Length].Set(P[to] / P[@from]);
        }

        public override double SurvivalProbability(  int @from, int to,double X)
        {
            return P[to] / P[from];
        }

        public override void SetTimeGrid(double[] tGrid)
        {
            int tSize = tGrid.Length;
            P = new double[tSize];
            for (int i = 0; i < tSize; i++)
                P[i] = Math.Exp(-lambda * tGrid[i]);
        }

    }
}
