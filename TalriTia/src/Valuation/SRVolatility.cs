/*!
* \class SRVolatility
* 
* Virtual class defining all possible quasi-implied volatilities to price
* swaptions with Dynamic Programming Algorithms.
* 
*/
namespace TalriTia.Valuation
{
    /// <summary>
    /// Empty abstract base: it declares no members for derived volatilities to share.
    /// </summary>
    public abstract class SRVolatility
    {
        /*!
         * \brief Default constructor
         * 
         */
        /// <summary>
        /// Default Constructor
        /// </summary>
        protected SRVolatility() { }
    }
}
