using System;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Abstract LIBOR index model details
    /// </summary>
    public abstract class ModelLibor : ModelIndex
    {
        /// <summary>
        /// Libor accrual start date
        /// </summary>
        protected Date accStart;

        /// <summary>
        /// Libor accrual end date
        /// </summary>
        protected Date accEnd;

        /// <summary>
        /// Accrual
        /// </summary>
        protected double accrual;

        /// <summary> 
        /// Constructor
        /// </summary>
        public ModelLibor(Index index, Date fixing_, Date valDate, int stateRank_ = 0)
            : base(fixing_, valDate, stateRank_)
        {
            // Only LiborIndex is accepted.
            if (index is LiborIndex)
            {
                var q = ((LiborIndex)index).Quote();
                var cal = q.GetCalendar();
                var bsd = q.BSD();
                // The start is the fixing moved by the quote's effective shift, and the end is the
                // start moved by the term, both on the quote's calendar. The accrual uses the
                // quote's day count, not the model day counter.
                this.accStart = cal.Advance(fixing, q.EffShift(), bsd, false);
                this.accEnd = cal.Advance(accStart, q.Term, bsd, false);
                accrual = q.DayCount().YearFraction(accStart, accEnd);
            }
            else
                throw new System.Exception("Wrong quote type in Libor model index");
        }
    }

    /// <summary>
    /// The simplest example of LIBOR index is the one given by a forward LIBOR, obtained from an input YieldCurve object
    /// </summary>
    public class ForwardLibor : ModelLibor
    {
        double forward;

        /// <summary>
        /// Costructor for a forward LIBOR index. The forward rate is computed only once and will be used for
        /// all valuation
        /// </summary>
        public ForwardLibor(Index index, Date fixing_, Date valDate)
            : base(index, fixing_, valDate) 
        {
            if (index is LiborIndex)
            {
                var curve = ((LiborIndex)index).ProjectionCurve();
                // Simple forward (P(start) / P(end) - 1) / accrual. For example, 0.99 and 0.985
                // with accrual 0.25 give 2.03%.
                this.forward = ((curve.P(accStart) / curve.P(accEnd)) - 1) / accrual;
            }
            else
                throw new Exception("Wrong type of index in forward Libor: " + index.Type);

        }

        /// <summary>
        /// Forward LIBOR value (is unique for every MC timePath)
        /// </summary>
        public override double MCValue(double X)
        {
            // The state variable is ignored, so every path sees the same rate.
            return forward; 
        }
    }
}
