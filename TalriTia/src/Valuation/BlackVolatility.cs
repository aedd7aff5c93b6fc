using System;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Valuation
{
    /*!
     * \class BlackVolatility
     * 
     * Black-Scholes normal (Bachelier) volatility
     * 
     */
    public class BlackVolatility : LocalVolatility
    {
        /// <summary>
        /// parameterTimes must be ascending. Vol i applies from times[i] to times[i+1], and the
        /// last vol extends flat past the last time.
        /// </summary>
        private double[] parameterTimes;                            /*! Exogenous parameter times */
        private double[] parameterVols;                             /*! Exogenous parameter normal volatilities */
        /// <summary>
        /// parameterVars[i] is the variance accumulated up to parameterTimes[i], so lookups need no
        /// loop.
        /// </summary>
        private double[] parameterVars;                             /*! Exogenous parameter variances */
        private double[] discretizedVars;                           /*! Exogenous discretized variances */

        private const double timeEpsilon = 1e-8;                    /*! Time tolerance for interpolation */

        /*!
         * \brief Sets the exogenous parameters of the model
         * 
         * \param parameterTimes_ Exogenous parameter times
         * \param parameterVols_ Exogenous parameter normal volatilities
         * 
         */
        public void SetParameters(double[] parameterTimes_, double[] parameterVols_)
        {
            parameterTimes = parameterTimes_;
            parameterVols = parameterVols_;

            // Must run after both arrays are set. SetTimeGrid reads parameterVars, so
            // SetParameters has to come first.
            CalculateAtCanonicalPoints();
        }

        /*!
         * \brief Sets the interpolated variances from the exogenous parameters
         * 
         * \param timeGrid Time grid
         * 
         */
        public override void SetTimeGrid(double[] timeGrid)
        {
            int nMax = timeGrid.Length - 1;
            discretizedVars = new double[nMax];
            for (int i = 0; i < nMax; i++)
            {
                // Variance added over each grid step; there are one fewer than the grid points.
                // With a constant vol of 0.01, the step from 0.5 to 1.0 gives 1e-4 * 0.5 = 5e-5.
                discretizedVars[i] = Variance(timeGrid[i + 1]) - Variance(timeGrid[i]);
            }
        }
        /*!
         * \brief (Not used) Sets the interpolated variances from the exogenous parameters
         * 
         * \param timeGrid Time grid
         * \param spotGrid Spot grid
         * 
         */
        public override void SetLattice(double[] timeGrid, double[][] spotGrid)
        {
            // The spot grid is ignored because this variance does not depend on spot.
            SetTimeGrid(timeGrid);
        }

        /*!
         * \brief Returns the discretized variance
         * 
         * \param timeIdx The time index
         * \param spotIdx The spot index (not used)
         * 
         * \return The variance for the given indexes
         */
        public override double Variance(int timeIdx, int spotIdx)
        {
            // spotIdx is ignored. timeIdx runs from 0 to the grid length minus 2.
            return discretizedVars[timeIdx];
        }

        /*!
         * \brief Returns the discretized variance
         * 
         * \param timeIdx The time index
         * \param spot The spot (not used)
         * 
         * \return The variance for the given indexes
         */
        public override double Variance(int timeIdx, double spot)
        {
            return discretizedVars[timeIdx];
        }

        /*!
         * \brief Gets the variance for a given time (0 if negative time)
         * 
         * Uses a upperbound of exogenous parameter times to search for the exact 
         * piecewise constant value.
         * 
         * If outside the exogenous times boundaries uses last or first volatility available 
         * for a flat extrapolation.
         * 
         * Uses recursive integration of the piecewise constant volatilities
         * 
         * \param t Time
         * 
         * \return The variance for a given time with flat extrapolation
         */
        private double Variance(double t)
        {
            // Non-positive times carry no variance.
            if (t <= 0.0) return 0.0;

            int idx = parameterTimes.UpperBound(t, timeEpsilon) - 1;
            double sig = parameterVols[idx];
            // With times [0, 1], vols [0.01, 0.02] and t = 1.5: vars[1] = 1e-4, plus 4e-4 * 0.5 =
            // 2e-4, giving 3e-4.
            return parameterVars[idx] + sig * sig * (t - parameterTimes[idx]);
        }

        /*!
         * \brief Integrates the variance recursively for a specific parameter spot dates grid
         * 
         */
        private void CalculateAtCanonicalPoints()
        {
            int nMax = parameterTimes.Length;
            parameterVars = new double[nMax];

            for (int i = 0; i < nMax; i++)
            {
                if (i == 0) parameterVars[i] = 0.0;
                else
                {
                    double sig = parameterVols[i - 1];
                    // Cumulative sum using the vol of the interval that ends at times[i].
                    // parameterVars[0] is 0 by definition.
                    parameterVars[i] = parameterVars[i - 1] + sig * sig * (parameterTimes[i] - parameterTimes[i - 1]);
                }
            }
        }

        #region ILocalVolatility Members


        public override double NormalStDev(int timeIdx, double spot)
        {
            // This model supplies only variances, so any caller needing a normal stdev must use
            // another volatility.
            throw new NotImplementedException("Normal standard deviation not supported for Black model");
        }

        public override double DiffNormalStDev(int timeIdx, double spot)
        {
            throw new NotImplementedException("Differential of normal standard deviation not supported for Black model");
        }

        #endregion
    }
}
