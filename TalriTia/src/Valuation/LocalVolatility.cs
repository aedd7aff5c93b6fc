/*!
 * \class LocalVolatility
 * 
 * Virtual class defining all possible local volatilities to price
 * swaptions with Dynamic Programming Algorithms.
 * 
 */
namespace TalriTia.Valuation
{
    /// <summary>
    /// Contract: SetTimeGrid or SetLattice must run before Variance or the stdev methods. timeIdx
    /// counts grid steps, from 0 to the grid length minus 2.
    /// </summary>
    public abstract class LocalVolatility
    {
        /// <summary>
        /// Read only by the default Variance(int, int). Every derived volatility shown overrides
        /// that method.
        /// </summary>
        protected double[][] varLattice;                                /*! The lattice of variances */

        /*!
         * \brief Gets the variance for a given time and spot indexes
         * 
         * \param timeIdx Time index of the exogenous variance
         * \param spot Spot value
         * 
         * \return The exogenous variance
         */
        public abstract double Variance(int timeIdx, double spot);

        /*!
         * \brief Gets the normal standard deviation for a given time and spot indexes
         * 
         * \param timeIdx Time index of the exogenous parameters
         * \param spot Spot value
         * 
         * \return The exogenous normal standard deviation
         */
        public abstract double NormalStDev(int timeIdx, double spot);

        /*!
         * \brief Gets the differential of the normal standard deviation for a given time and 
         * spot indexes
         * 
         * \param timeIdx Time index of the exogenous parameters
         * \param spot Spot value
         * 
         * \return The normal standard deviation
         */
        public abstract double DiffNormalStDev(int timeIdx, double spot);

        /*!
         * \brief Sets the exogenous variances to the chosen grids.
         *  
         * Sets the current variances from the exogenous parameters 
         * 
         * \param timeGrid The chosen times grid in which the variance will be sotred
         */
        public virtual void SetTimeGrid(double[] timeGrid)
        {
            // The default throws, so any model used with a time grid must override this.
            throw new System.NotImplementedException("Time discretization not supported for chosen model");
        }

        /*!
         * \brief Sets the lattice with exogenous variances to a chosen grid
         * 
         * Sets the current grids from the exogenous parameters 
         * 
         * \param timeGrid the current time grid (delivery times)
         * \param spotGrid the current spot grif for each delivery time
         * 
         */
        public virtual void SetLattice(double[] timeGrid, double[][] spotGrid)
        {
            throw new System.NotImplementedException("Lattice discretization not supported for chosen model");
        }

        /*!
         * \brief Gets the variance for a given time and spot indexes
         * 
         * \param timeIdx Time index of the exogenous parameters
         * \param spotIdx spot index of the exogenous parameters 
         * 
         * \return The exogeneous parameters.
         */
        public virtual double Variance(int timeIdx, int spotIdx)
        {
            // Indexed [timeIdx][spotIdx]. It is null until a derived class fills it.
            return varLattice[timeIdx][spotIdx];
        }

        /*!
         * \brief Default constructor
         * 
         */
        /// <summary>
        /// Default Constructor
        /// </summary>
        protected LocalVolatility() { }
    }
}
