using System;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Valuation
{
    /*!
     * \class DDVolatility
     * 
     * Calculates a displaced-diffusity volatility
     * 
     */
    public class DDVolatility : LocalVolatility
    {
        private double[] parameterTimes;                            /*! Exogenous parameter times */
        private double[] parameterVols;                             /*! Exogenous parameter lognormal volatilities */
        private double[] parameterBetas;                            /*! Exogenous parameter betas (exponents) */
        private double[] parameterVars;                             /*! Exogenous parameter variances */

        private double[] discretizedVars;                           /*! Exogenous discretized variances */
        private double[] discretizedStDevs;                         /*! Exogenous discretized standard deviations */
        private double[] discretizedBetas;                          /*! Exogenous discretized betas */

        private const double timeEpsilon = 1e-8;                    /*! Time tolerance for interpolation */
        /// <summary>
        /// Spots with magnitude below threshold are pushed out to plus or minus threshold in
        /// Variance. A zero threshold would let a zero spot divide by zero.
        /// </summary>
        private double threshold;                                   /*! Bound in the inferior limit of the extrapolation */

        /*!
         * \brief Constructor
         * 
         * Constructor for flat extrapolation of chosen threshold magnitud
         * 
         * \param threshold_ The dead limit in spot space
         */
        /// <summary>
        /// Constructor
        /// Constructor for flat extrapolation of chosen threshold magnitud
        /// </summary>
        /// <param name="threshold_">The dead limit in spot space</param>
        public DDVolatility(double threshold_)
        {
            threshold = threshold_;
        }

        /*!
         * \brief Sets the exogenous parameters of the model
         * 
         * \param parameterTimes_ Exogenous parameter times
         * \param parameterVols_ Exogenous parameter lognormal volatilities
         * \param parameterBetas_ Exogenous parameter betas
         * 
         */
        public void SetParameters(double[] parameterTimes_, double[] parameterVols_,
                                       double[] parameterBetas_)
        {
            parameterTimes = parameterTimes_;
            parameterVols = parameterVols_;
            parameterBetas = parameterBetas_;

            // The cumulative variances are rebuilt here, so SetParameters must precede
            // SetTimeGrid.
            CalculateAtCanonicalPoints();
        }

        /*!
         * \brief Sets the interpolated variances, standard deviations and betas 
         * from the exogenous parameters
         * 
         * \param timeGrid Time grid
         * 
         */
        public override void SetTimeGrid(double[] timeGrid)
        {
            int nMax = timeGrid.Length - 1;
            discretizedVars = new double[nMax];
            discretizedBetas = new double[nMax];
            discretizedStDevs = new double[nMax];

            for (int i = 0; i < nMax; i++)
            {
                double dVar = Variance(timeGrid[i + 1]) - Variance(timeGrid[i]);
                discretizedVars[i] = dVar;
                discretizedStDevs[i] = System.Math.Sqrt(dVar);
                // Beta is taken at the step's start time, as in CEV.
                int idx = parameterTimes.UpperBound(timeGrid[i], timeEpsilon) - 1;
                discretizedBetas[i] = parameterBetas[idx];
            }
        }

        /*!
         * \brief (Not used) Sets the interpolated variances, standard deviations and betas 
         * from the exogenous parameters
         * 
         * \param timeGrid Time grid
         * \param spotGrid Spot grid
         * 
         */
        public override void SetLattice(double[] timeGrid, double[][] spotGrid)
        {
            throw new Exception("Configuration of lattice variance not supported for DD model");
        }

        /*!
         * \brief Returns the discretized variance with respect to spot dimension
         * (not used)
         * 
         * \param timeIdx the time index to get the variance
         * \param spotIdx the spot index (not used)
         * 
         * \return the variance for the given indexes
         */
        public override double Variance(int timeIdx, int spotIdx)
        {
            throw new Exception("Lattice variance not supported for DD model");
        }

        /*!
         * \brief Returns the discretized variance
         * 
         * \param timeIdx the time index to get the variance
         * \param spot the spot to return the variance
         * 
         * \return the variance for the given indexes
         */
        public override double Variance(int timeIdx, double spot)
        {
            double beta = discretizedBetas[timeIdx];
            // The spot's magnitude is floored at threshold and its sign kept; zero maps to
            // +threshold. With threshold 0.001, -0.0004 becomes -0.001. Spots at or below
            // -threshold are unchanged.
            if (spot < 0.0 && spot > -threshold) spot = -threshold; //shift rates as below threshold
            else if (spot >= 0.0 && spot < threshold) spot = threshold;

            // Relative variance (beta + (1 - beta) / spot)^2 * var. With var = 0.04, beta = 0.5
            // and spot = 0.02, the factor is 25.5^2 = 650.25, giving 26.01.
            return discretizedVars[timeIdx] * System.Math.Pow(beta + (1.0 - beta) / spot, 2);
        }

        /*!
         * \brief Returns the discretized lognormal standard deviation multiplied
         * by the spot
         * 
         * \param timeIdx time index
         * \param spot the spot 
         * 
         * \return the variance for the given indexes
         */
        public override double NormalStDev(int timeIdx, double spot)
        {               
            double beta = discretizedBetas[timeIdx];
            // Normal stdev sig * (beta * spot + 1 - beta), linear in spot and with no threshold
            // applied. Beta = 1 gives sig * spot; beta = 0 gives sig.
            return discretizedStDevs[timeIdx] * (beta * spot + (1.0 - beta));
        }

        /*!
         * \brief Returns the discretized lognormal standard deviation multiplied
         * by the spot
         * 
         * \param timeIdx time index
         * \param spot the spot 
         * 
         * \return the variance for the given indexes
         */
        public override double DiffNormalStDev(int timeIdx, double spot)
        {
            double beta = discretizedBetas[timeIdx];
            double sig = discretizedStDevs[timeIdx];
            // Derivative of NormalStDev with respect to spot, so it is constant in spot.
            return beta * sig;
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
            if (t <= 0.0) return 0.0;
            else
            {
                int idx = parameterTimes.UpperBound(t, timeEpsilon) - 1;  
                double sig = parameterVols[idx];
                // Same flat-extrapolated cumulative variance as BlackVolatility; see the worked
                // example there.
                return parameterVars[idx] + sig * sig * (t - parameterTimes[idx]);
            }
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
                    parameterVars[i] = parameterVars[i - 1] + sig * sig * (parameterTimes[i] - parameterTimes[i - 1]);
                }
            }
        }
    }
}
