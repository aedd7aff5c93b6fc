using TalriTia.Trades;

namespace TalriTia.Valuation
{
    ///<summary>
    /// Reduced structure for a fitted expiry 
    ///</summary>
    public class FittedExpiry
    {
        /// <summary>
        /// The fitted expiry
        /// </summary>
        public Date Expiry { get; set; }

        /// <summary>
        /// The fitness measure
        /// </summary>
        public double Fitness { get; set; }

        /// <summary>
        /// Numeers of iterations to convergence
        /// </summary>
        public int Iterations { get; set; }

        /// <summary>
        /// The fitted options for a given expiry
        /// </summary>
        public FittedOption[] FittedOptions { get; set; }
    }
}
