using System;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary> 
    /// A spot FX index is a strike spot FX value read at a given fixing date. 
    /// The fixing value is taken from the model given on construction
    /// </summary>
    public class SpotFX : ModelIndex
    {
        double forward;

        int stateRank;

        /// <summary> 
        /// Constructor for a SpotFX index based on the content of the given index object 
        /// </summary>
        public SpotFX(Index index, Date fixing_, Date valDate, Model model, int stateRank_ = 0)
            : base(fixing_, valDate, 0)
        {
            // Only SpotFXIndex is accepted; building the error message needs model to be non-null.
            if (index is SpotFXIndex)
            {
                // The forward is read once at construction. MCValue scales it by the state, so X =
                // 1 returns the forward and X = 1.1 returns 10% more.
                this.forward = index.Forward(fixing_);
                this.stateRank = stateRank_;
            }
            else
                throw new Exception("Wrong type of index in model " + model.Type + ": " + index.Type);
        }

        /// <summary> 
        /// Model's SpotFX index is X * f where f is the initial forward spot FX rate and X is the state variable
        /// </summary>
        public override double MCValue(double X)
        {
            return forward * X;
        }
    }
}
