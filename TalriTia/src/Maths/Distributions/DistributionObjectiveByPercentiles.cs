/*
 * Scores a candidate parameter vector by how far its quantiles sit from a sample's empirical
 * percentiles. SetSample computes the empirical percentiles once through HistoricalDistribution
 * and must be called before Value, which otherwise throws. Each Value call builds a new
 * distribution through DistributionFactory from the stored type name and sums the weighted squared
 * gaps. This shape fits it to minimizers that take a Function of a parameter array.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    public class DistributionObjectiveByPercentiles : Function
    {
        private readonly double[] percents;
        private double[] histPercentiles;
        private readonly double[] weights;
        private readonly int nPercentiles;
        private bool sampleSet;
        private readonly string type;

        public DistributionObjectiveByPercentiles(double[] p_, double[] w_, string type_)
        {
            // Copies of the inputs keep later changes to the caller's arrays from altering the
            // objective.
            percents = p_.Copy();
            weights = w_.Copy();
            type = type_;
            sampleSet = false;

            nPercentiles = percents.Length;
            if (weights.Length != nPercentiles)
            {
                throw new Exception("Wrong sizes in distribution objective");
            }
        }

        public override double Value(double[] x)
        {
            if (!sampleSet)
            {
                throw new Exception("Sample not set in distribution objective");
            }

            Distribution distribution = DistributionFactory.Get(type, x);
            double objValue = 0;
            for (int i = 0; i < nPercentiles; i++)
            {
                // Example: weight 2, empirical percentile 1.2 and model quantile 1.0 add 2 * 0.04
                // = 0.08.
                objValue += weights[i] * Math.Pow(histPercentiles[i] - distribution.CumulativeInverse(percents[i]), 2);
            }
            return objValue;
        }

        public void SetSample(double[] r)
        {
            histPercentiles = new double[nPercentiles];

            HistoricalDistribution myHist = new HistoricalDistribution(r);

            for (int i = 0; i < nPercentiles; i++)
            {
                // The same probability levels are applied to the sample, so histPercentiles lines
                // up index by index with percents and weights.
                histPercentiles[i] = myHist.CumulativeInverse(percents[i]);
            }
            sampleSet = true;
        }
    }
}
