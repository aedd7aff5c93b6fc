/*
 * Turns a sample of returns into an empirical distribution. The constructor sorts a copy and gives
 * each sorted value the plotting position (i+1)/(n+1), then builds two linear interpolations: one
 * maps a value to a probability, the other maps back. Cumulative and CumulativeInverse only query
 * these two interpolations, and Density is not supported. The static helpers work on any arrays
 * and average with n, not n-1: moments, correlation, covariance, autocorrelation and binned
 * frequencies. Moment on an instance passes the stored, unsorted returns to them.
 */
using System;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Historical distribution computed via empirical CDF
    /// </summary>
    public class HistoricalDistribution : Distribution
    {
        /// <summary>
        /// Sample size and the stored returns, which Moment reads in their original order.
        /// </summary>
        private Int32 nReturns;
        private Double[] returns;

        /// <summary>
        /// Forward interpolator (return to probability) and inverse interpolator (probability to
        /// return), both filled once in the constructor and only read afterwards.
        /// </summary>
        private Interpolation cdfInterpolation;
        private Interpolation cdfInvInterpolation;

        /// <summary>
        /// Historical distribution constructor,
        /// computes the empirical CDF (forward and inverse) once for all
        /// </summary>
        /// <param name="returns_">
        /// Array of historical vectors
        /// </param>
        public HistoricalDistribution(Double[] returns_)
        {

            returns = returns_.Copy();
            nReturns = returns.Length;
            Double[] cdf = new Double[nReturns];

            // Sorting orders the x grid of the forward interpolation, so each probability pairs
            // with a rank rather than with the input order.
            Double[] sortReturns = returns_.Copy();
            Array.Sort(sortReturns);

            for (int i = 0; i < nReturns; i++)
            {
                // The plotting position keeps every probability strictly inside (0,1): for four
                // returns the grid is 0.2, 0.4, 0.6, 0.8, so the smallest return maps to 0.2, not
                // 0.
                cdf[i] = (Double)(i + 1) / (Double)(nReturns + 1);
            }

            cdfInterpolation = new LinearInterpolation(1.0000000000000002E-14);
            cdfInterpolation.SetGrids(sortReturns, cdf);
            cdfInvInterpolation = new LinearInterpolation(1.0000000000000002E-14);
            // The same two arrays with their roles swapped give the inverse, and its grid is
            // always ordered because cdf strictly increases.
            cdfInvInterpolation.SetGrids(cdf, sortReturns);
        }

        /// <summary>
        /// Empty PDF for historical distribution
        /// Throws exception
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public override Double Density(Double x)
        {
            throw new Exception("PDF not supported for historical distribution");
        }

        /// <summary>
        /// CDF via ecdf
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public override Double Cumulative(Double x)
        {
            // The result is linear between neighbouring sorted returns: with sorted returns -1 and
            // 1 at probabilities 0.2 and 0.4, x = 0 gives 0.3. Values beyond the sample range
            // follow the interpolation's own rule.
            return cdfInterpolation.Interpolate(x);
        }

        /// <summary>
        /// Inverse of empirical CDF
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public override Double CumulativeInverse(Double y)
        {
            // A probability between two plotting positions gives the linearly weighted return; y =
            // 0.3 in the example above gives 0.
            return cdfInvInterpolation.Interpolate(y);
        }

        /// <summary>
        /// Computes Moment of order m for sample set, after standardization
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public override Double Moment(Int32 m)
        {
            // Only negative orders are rejected here. Order 0 passes on and is rejected by the
            // static overload, which also rejects orders above 4.
            if (m < 0)
                throw new Exception("Cannot calculate moment of negative order in historical distribution");

            return Moment(returns, m);
        }


        /// <summary>
        /// Computes Moment for sample set 
        /// </summary>
        /// <param name="r0"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Double Moment(Double[] r0, Int32 m)
        {
            Double sum = 0.0;
            Double sum2 = 0.0;
            Double sum3 = 0.0;
            Double sum4 = 0.0;

            Int32 nr = r0.Length;
            Double nRet = (Double)nr;

            // All four power sums are accumulated before the order is checked, so every call makes
            // the full pass over the data.
            for (int i = 0; i < nr; i++)
            {
                Double ret = r0[i];
                sum += ret;
                sum2 += Math.Pow(ret, 2.0);
                sum3 += Math.Pow(ret, 3.0);
                sum4 += Math.Pow(ret, 4.0);
            }

            Double result = 0.0;

            if (m < 1)
                throw new Exception("Moment order cannot be lower than 1");

            // Order 1 is the mean. Order 2 is the standard deviation, not the variance, with n in
            // the denominator: for 1, 2, 3 the mean is 2 and the result is sqrt(14/3 - 4) ≈ 0.816.
            if (m == 1)
                result = sum / nRet;

            else if (m == 2)
                result = Math.Sqrt(sum2 / nRet - Math.Pow(sum / nRet, 2.0));

            else if (m == 3)
            {
                Double mean = sum / nRet;
                Double secondMoment = sum2 / nRet;
                Double sigma = Math.Sqrt(secondMoment - Math.Pow(mean, 2.0));
                // Expands the third central moment from raw moments as E[x³] - 3μE[x²] + 2μ³, then
                // divides by σ³ to give skewness. A constant sample makes σ zero, so the result is
                // not finite.
                result = sum3 / nRet - 3 * mean * secondMoment + 2 * Math.Pow(mean, 3.0);
                result /= Math.Pow(sigma, 3.0);
            }

            else if (m == 4)
            {
                Double mean = sum / nRet;
                Double secondMoment = sum2 / nRet;
                Double sigma = Math.Sqrt(secondMoment - Math.Pow(mean, 2.0));
                Double thirdMoment = sum3 / nRet;
                // The fourth central moment divided by σ⁴ is the kurtosis itself, about 3 for
                // normal data, not excess kurtosis.
                result = sum4 / nRet - 4 * mean * thirdMoment + 6 * Math.Pow(mean, 2.0) * secondMoment - 3 * Math.Pow(mean, 4.0);
                result /= Math.Pow(sigma, 4.0);
            }
            else throw new Exception("Moment not implemented yet");

            return result;
        }

        /// <summary>
        /// Returns the autocorrelation of an array, given an integer lag
        /// </summary>
        /// <param name="r"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public static Double AutoCorrelation(Double[] r, Int32 u)
        {
            Int32 nr = r.Length;
            // The lag must leave at least one pair; a lag of n-1 leaves exactly one.
            if (u > nr - 1)
                throw new Exception("Insufficient number of points to shift");

            // Pairs each value with the one u steps later: for five values and u = 2 the pairs are
            // (r0,r2), (r1,r3), (r2,r4).
            Int32 lower_nr = nr - u;
            Double[] r0 = new Double[lower_nr];
            Double[] r1 = new Double[lower_nr];

            for (int i = 0; i < lower_nr; i++)
            {
                r0[i] = r[i];
                r1[i] = r[i + u];
            }

            // The two overlapping windows are treated as separate samples, each centred on its own
            // mean and scaled by its own variance.
            return Correlation(r0, r1);
        }

        /// <summary>
        /// Returns the correlation of 2 arrays
        /// </summary>
        /// <param name="r0"></param>
        /// <param name="r1"></param>
        public static Double Correlation(Double[] r0, Double[] r1)
        {
            Int32 nr = r0.Length;

            if (r1.Length != nr)
                throw new Exception("Inconsistent sizes in Correlation function");

            Double sum0 = 0.0;
            Double sum0_2 = 0.0;
            Double sum1 = 0.0;
            Double sum1_2 = 0.0;
            Double sumXY = 0.0;

            for (int i = 0; i < nr; i++)
            {
                Double ret0 = r0[i];
                Double ret1 = r1[i];

                sum0 += ret0;
                sum0_2 += ret0 * ret0;
                sum1 += ret1;
                sum1_2 += ret1 * ret1;
                sumXY += ret0 * ret1;
            }

            Double nRet = (Double)nr;

            sum0 /= nRet;
            sum1 /= nRet;
            sum0_2 = sum0_2 / nRet - sum0 * sum0;
            sum1_2 = sum1_2 / nRet - sum1 * sum1;
            sumXY /= nRet;

            // Pearson correlation with population moments. The variances are differences of raw
            // sums, so a constant array gives a zero or rounding-sized variance and a non-finite
            // or unstable result.
            return (sumXY - sum0 * sum1) / Math.Sqrt(sum0_2 * sum1_2);

        }

        /// <summary>
        /// Returns the covariance of 2 arrays
        /// </summary>
        /// <param name="r0"></param>
        /// <param name="r1"></param>
        public static Double Covariance(Double[] r0, Double[] r1)
        {
            Int32 nr = r0.Length;

            if (r1.Length != nr)
                throw new Exception("Inconsistent sizes in covariance function");

            Double sum0 = 0.0;
            Double sum0_2 = 0.0;
            Double sum1 = 0.0;
            Double sum1_2 = 0.0;
            Double sumXY = 0.0;

            for (int i = 0; i < nr; i++)
            {
                Double ret0 = r0[i];
                Double ret1 = r1[i];

                sum0 += ret0;
                sum0_2 += ret0 * ret0;
                sum1 += ret1;
                sum1_2 += ret1 * ret1;
                sumXY += ret0 * ret1;
            }

            Double nRet = (Double)nr;

            sum0 /= nRet;
            sum1 /= nRet;
            sum0_2 = sum0_2 / nRet - sum0 * sum0;
            sum1_2 = sum1_2 / nRet - sum1 * sum1;
            sumXY /= nRet;

            // Population covariance E[xy] - E[x]E[y], dividing by n rather than n-1.
            return sumXY - sum0 * sum1;
        }
        /// <summary>
        /// Returns the array of quantities in categories defined by boundaries
        /// if relative is true returns the array of relative frequencies, otherwise the amount
        /// </summary>
        /// <param name="data"></param>
        /// <param name="bounds"></param>
        /// <param name="relative"></param>
        /// <returns></returns>
        public static Double[] SortCategories(Double[] data, Double[] bounds, Boolean relative)
        {

            // Each bound gives one category, so bounds are expected in ascending order. An empty
            // bounds array fails at the first datum because bounds[0] is read.
            Int32 nCategories = bounds.Length;

            Int32[] cat = new Int32[nCategories].Set(0);

            Int32 nData = data.Length;

            for (int i = 0; i < nData; i++)
            {
                Double datum = data[i];
                // Values at or below the first bound are counted in category 0. Every datum takes
                // exactly one of these branches, so the counts always add up to nData.
                if (datum <= bounds[0])
                    cat[0]++;
                else if (datum >= bounds.Back())
                    cat[nCategories - 1]++;
                else
                {
                    // Interior values take the category one below the index UpperBound returns for
                    // them.
                    Int32 cIdx = bounds.UpperBound(datum) - 1;
                    cat[cIdx]++;
                }
            }

            Double[] res = new Double[nCategories];

            if (relative)
            {
                // Relative frequencies are divided by the number of data points, so they sum to 1.
                // With empty data each entry is 0/0, which gives NaN.
                Double nD = (Double)nData;

                for (int i = 0; i < nCategories; i++)
                {
                    res[i] = (Double)cat[i] / nD;
                }
            }

            else
            {
                for (int i = 0; i < nCategories; i++)
                {
                    res[i] = (Double)cat[i];
                }
            }

            return res;
        }
    }
}
