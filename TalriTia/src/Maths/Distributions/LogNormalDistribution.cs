/*
 * Lognormal distribution parametrized by its mean x0 and log-volatility sigma: X = x0·exp(−σ²/2 +
 * σZ) with Z standard normal, which is what CumulativeInverse computes. d(x) is the standardized
 * log that the density and the cumulative share.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    public class LogNormalDistribution : Distribution
    {
        // Data

        private double x0;

        private double sigma;

        private double var;

        private double coeff;

        public LogNormalDistribution(double x0_, double sigma_)
        {
            x0 = x0_;
            sigma = sigma_;

            var = Math.Pow(sigma, 2.0);

            location = x0;
            // Scale is the mean times sigma; for x0 = 100 and sigma = 0.2 it is 20.
            scale = x0 * sigma;
            coeff = Constant.C_SQRT2PI * sigma;
        }

        public override double Density(double x)
        {
            // Support is x > 0, so the density and the cumulative are zero at and below zero.
            if (x <= 0.0)
            {
                return 0.0;
            }

            return Math.Exp(-0.5 * Math.Pow(d(x), 2.0)) / coeff / x;
        }

        public override double Cumulative(double x)
        {
            if (x <= 0.0)
            {
                return 0.0;
            }

            return NormalFunction.Cumulative(d(x));
        }

        public override double CumulativeInverse(double y)
        {
            return x0 * Math.Exp(-0.5 * var + sigma * NormalFunction.CumulativeInverse(y));
        }

        public override double Moment(int m)
        {
            if (m < 0)
            {
                throw new Exception("Cannot calculate moment of negative order in LogNormal distribution");
            }

            if (m == 0)
            {
                return 1.0;
            }
            else if (m == 1)
            {
                return x0;
            }
            
            throw new Exception("Moment not implemented for LogNormal distribution");
        }

        private double d(double x)
        {
            // Example: x = x0 gives d = σ/2, so Cumulative(x0) = N(σ/2), slightly above one half.
            return Math.Log(x / x0) / sigma + 0.5 * sigma;
        }
    }
}
