using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Normal Distribution
    /// </summary>
    public class NormalDistribution : Distribution
    {
        /// <summary>
        /// Instantiates normal standard distribution (0,1)
        /// </summary>
        public NormalDistribution()
        {
        }

        /// <summary>
        /// Instantiates normal distribution with given mean and stdev
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="stdev"></param>
        public NormalDistribution(Double mean, Double stdev)
        {
            location = mean;
            scale = stdev;
        }

        /// <summary>
        /// PDF of normal distribution
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public override Double Density(Double x)
        {
            Double z = Standardize(x);
            // 1/sqrt(2*pi) is the standard normal constant. Dividing by scale turns the density of
            // z into the density of x, so a zero scale gives infinity or NaN.
            return 0.398942280401432677939946059934 * Math.Exp(-0.5 * z * z) / scale;
        }

        /// <summary>
        /// CDF of normal distribution
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public override Double Cumulative(Double x)
        {
            return NormalFunction.Cumulative(Standardize(x));
        }

        /// <summary>
        /// Inverse of CDF of normal distribution
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public override Double CumulativeInverse(Double y)
        {
            // The standard normal quantile is mapped back to this distribution by
            // StandardizeInverse.
            return StandardizeInverse(NormalFunction.CumulativeInverse(y));
        }

        /// <summary>
        /// Computes the moment of order m
        /// If location and scale are defined they are used (this only makes sense for m = 1,2)
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public override Double Moment(Int32 m)
        {
            if(m < 0)
                throw new Exception("Cannot calculate moment of negative order in Normal distribution");

            // Order 2 returns scale, the standard deviation, which matches the convention of
            // HistoricalDistribution.Moment. Every order above 2 returns 0.0.
            if (m == 0)
                return 1.0;
            else if (m == 1)
                return location;
            else if (m == 2)
                return scale;
            else
                return 0.0;
        }
        

    }
}
