using System;
using System.Linq;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;

namespace TalriTia.Valuation
{
    public class TakahashiIntensity : DefaultIntensity
    {
        int nCanonical, tGridSize;
        double p, S0, timeEpsilon;
        double[] t, b, canIntB, intB; // variable canIntB to integrate b between t[i-1] and t[i]. intB is canIntB with all the valuation grid

        /// <summary>
        /// t must start at 0 (within 1E-8) and match b in length. b[i] is the rate on [t[i],
        /// t[i+1]), and the last rate carries on past t.Back().
        /// </summary>
        public TakahashiIntensity(double p_, double S0_, double[] t_, double[] b_)
        {
            p = p_; S0 = S0_;
            t = t_.Copy();
            b = b_.Copy();
            nCanonical = t.Length;
            if (nCanonical < 1)
                throw new Exception("Time grid too small in Takahashi intensity");
            timeEpsilon = 1E-8;
            if (!t[0].EqualTo(0, timeEpsilon))
                throw new Exception("Time grid does not start at 0 in Takahashi intensity");
            if (b.Length != nCanonical) throw new Exception("Invalid grid sizes in Takahashi intensity");

            canIntB = new double[nCanonical];
            canIntB[0] = 0.0;
            CalculateAtCanonicalPoints();
        }

        public override void SurvivalProbability(out double[] dp, int @from, int to, double[] S)
        {
            int xLen = S.Length;
            dp = new double[xLen];
            double dInt = intB[to] - intB[from];
            for (int i = 0; i < xLen; i++)
                dp[i] = Math.Exp(-dInt * Math.Pow(S0 / S[i], p));
        }

        public override double SurvivalProbability(int @from, int to, double S)
        {
            return Math.Exp(-(intB[to] - intB[from]) * Math.Pow(S0 / S, p));
        }

        public override void SetTimeGrid(double[] tGrid)
        {
            tGridSize = tGrid.Length;
            intB = new double[tGridSize];

            for (int i = 0; i < tGridSize; i++)
            {
                double x = tGrid[i];
                // Times before t[0] have zero integrated hazard.
                if (x < t[0] + timeEpsilon)
                    intB[i] = 0.0;
                else if (x > t.Back() - timeEpsilon)
                    intB[i] = canIntB.Back() + b.Back() * (x - t.Back());
                else
                {
                    int idx = t.UpperBound(x, timeEpsilon) - 1; // i.e. t[idx] <= x < t[idx+1]
                    intB[i] = canIntB[idx] + b[idx] * (x - t[idx]);
                }
            }
        }

        private void CalculateAtCanonicalPoints()
        {
            for (int i = 1; i < nCanonical; i++)
                canIntB[i] = canIntB[i - 1] + b[i - 1] * (t[i] - t[i - 1]);
        }


    }
}
