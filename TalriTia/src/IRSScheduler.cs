/*
 * Fixed-float swap scheduler: leg 1 is the fixed leg, leg 2 the floating leg, and the floating
 * rate index is loaded from the quote store in Set. The par swap rate divides the floating leg's
 * present value by the fixed leg's annuity, for either a tenor or an explicit maturity. Set must
 * run before any other call, since the index and its scheduler are created there.
 */
using System;

namespace TalriTia
{
    using Market;
    using Market.Quotes;

    public class IRSScheduler : SwapScheduler
    {
        //  Attributes
        //      Core attributes
        private CashRate index;
        private IndexScheduler indexGenerator;
        //  Core methods
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            index = (CashRate)QuoteFactory.Get(IndexID, db, unique);
            indexGenerator = index.IndexScheduler();
        }

        /// <summary>
        /// Par rate, e.g. floating PV 0.045 over annuity 0.9 gives 0.05; the index's own term sets
        /// its projection periods.
        /// </summary>
        public double SwapRate
           (Date tradeDate,
            Period tenor,
            YieldCurve discCurve,
            YieldCurve projCurve)
        {
            double annuity = Annuity(tradeDate, tenor, discCurve);
            double pvFloat = PVFloat(Leg2Generator(), indexGenerator, index.Term, tradeDate, tenor, discCurve, projCurve);

            return pvFloat / annuity;
        }

        public double SwapRate
           (Date tradeDate,
            Date maturity,
            YieldCurve discCurve,
            YieldCurve projCurve)
        {
            double annuity = Annuity(tradeDate, maturity, discCurve);
            double pvFloat = PVFloat(Leg2Generator(), indexGenerator, index.Term, tradeDate, maturity, discCurve, projCurve);

            return pvFloat / annuity;
        }
        /// <summary>
        /// Annuities use leg 1, the same leg that FixedLegSchedule reports.
        /// </summary>
        public double Annuity
           (Date tradeDate,
            Date maturity,
            YieldCurve discCurve)
        {
            return Annuity(Leg1Generator(), tradeDate, maturity, discCurve);
        }
        public double Annuity(Date tradeDate, Period term, YieldCurve discCurve)
        {
            return Annuity(Leg1Generator(), tradeDate, term, discCurve);
        }
        public void FixedLegSchedule(
            Date tradeDate,
            Period term,
            out Date[] start,
            out Date[] end,
            out Date[] pay,
            out double[] acc)
        {
            Schedule(1, tradeDate, term, out start, out end, out pay, out acc);
        }
        public void FloatLegSchedule(
            Date tradeDate,
            Period term,
            out Date[] start,
            out Date[] end,
            out Date[] pay,
            out double[] acc)
        {
            Schedule(2, tradeDate, term, out start, out end, out pay, out acc);
        }
        //  Inquiry methods
        public Period Tenor()
        {
            return Leg2Generator().Tenor;
        }
        /// <summary>
        /// Index accrual periods for the given fixing dates, each spanning the index term.
        /// </summary>
        public IndexSchedule IndexSchedule(Date[] fixings)
        {
            return indexGenerator.Schedule(fixings, index.Term);
        }
        public CashRate Index()
        {
            return index;
        }
        //  Variables
        public string IndexID { get; set; }
    }
}
