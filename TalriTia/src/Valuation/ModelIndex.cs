using System;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary> 
    /// Abstract index model details
    /// </summary>
    public abstract class ModelIndex
    {
        /// <summary> 
        /// Index fixing date
        /// </summary>
        protected Date fixing;

        /// <summary> 
        /// Fixing time
        /// </summary>
        protected double tFix;

        /// <summary>
        /// Position in the MC state vector that MCValue(double[]) reads; it is set only by the
        /// constructor.
        /// </summary>
        int stateRank;

        /// <summary> 
        /// Fixing index within a valuation time grid
        /// </summary>
        protected int timeGridIdx;

        /// <summary> 
        /// Constructor
        /// </summary>
        public ModelIndex(Date fixing_, Date valDate, int stateRank_ = 0)
        {
            fixing = fixing_.Clone();
            var dayCount = new ModelDayCounter();
            // Time in model year fractions; negative when the fixing falls before valDate.
            tFix = dayCount.YearFraction(valDate, fixing_);
            this.stateRank = stateRank_;
        }

        /// <summary> 
        /// PDE model index formula (for the first state variable X)
        /// </summary>
        public virtual double PDE1FValue(double X)
        {
            // By default the PDE value reuses the MC formula, so an index only has to define
            // MCValue.
            return MCValue(X);
        }

        /// <summary> 
        /// MC model index formula
        /// </summary>
        public abstract double MCValue(double X);

        /// <summary> 
        /// Gives back fixing time (to be used within PDE models to separate the two values before/after fixing)
        /// </summary>
        public virtual double FixingTime() { return tFix; }

        /// <summary> 
        /// If the model status is past, this method will set the time grid index for which the market value is known
        /// </summary>
        public virtual void SetTimeGridIndex(int idx)
        {
            timeGridIdx = idx;
        }

        /// <summary> 
        /// MC model index formula
        /// </summary>
        public double MCValue(double[] X)
        {
            // X must have more than stateRank entries.
            return MCValue(X[stateRank]);
        }
    }

    /// <summary> 
    /// The simplest index which can appear in a structured product is a constant index (or value)
    /// </summary>
    public class ConstantIndex : ModelIndex
    {
        /// <summary>
        /// Returned for every state, so the value never depends on the simulation.
        /// </summary>
        double c;

        /// <summary> 
        /// Constructor to build a constant index using a constant value
        /// </summary>
        public ConstantIndex(double c_, Date fixing_, Date valDate, int stateRank_ = 0)
            : base(fixing_, valDate, stateRank_) { this.c = c_; }

        /// <summary> 
        /// Constant index values
        /// </summary>
        public override double MCValue(double X)
        {
            return c;
        }
    }
}
