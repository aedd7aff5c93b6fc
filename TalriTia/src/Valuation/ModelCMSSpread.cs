using System;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary> 
    /// Abstract CMS spread index model details. Each CMS spread index in an autocallable
    /// product is notionally equivalent to a linear combination of two CMS indexes with the 
    /// same schedules.
    /// </summary>
    public abstract class ModelCMSSpread : ModelIndex
    {
        /// <summary>
        /// Neither leg model is assigned in this class; both must be set before PDE1FValue or
        /// MCValue is called.
        /// </summary>
        protected ModelCMS cms1;
        protected ModelCMS cms2;

        double coeff1;
        double coeff2;

        /// <summary> 
        /// Constructor required that we will use the same constructor name for financial indexes
        /// </summary>
        public ModelCMSSpread(Index index, Date fixing_, Date valDate, int stateRank_ = 0)
            : base(fixing_, valDate, 0)
        {
            // Only CMSSpreadIndex is accepted. The value is coeff1 * cms1 + coeff2 * cms2; for
            // example, weights 1 and -1 with swap rates 3% and 2% give 1%.
            if (index is CMSSpreadIndex)
            {
                var csi = (CMSSpreadIndex)index;
                this.coeff1 = csi.Coeff1;
                this.coeff2 = csi.Coeff2;
            }
            else
                throw new Exception("Wrong type of index in CMS spread index: " + index.Type);
        }

        /// <summary> 
        /// PDE spread index value (for the first state variable in a 1F pde)
        /// </summary>
        public override double PDE1FValue(double X)
        {
            return coeff1 * cms1.PDE1FValue(X) + coeff2 * cms2.PDE1FValue(X);
        }

        /// <summary> 
        /// MC spread index value
        /// </summary>
        public override double MCValue(double X)
        {
            return coeff1 * cms1.MCValue(X) + coeff2 * cms2.MCValue(X);
        }
    }
}
