/*
 * Turns a put clause into windows of model time, each with a put price. A valuation can then ask
 * at time t whether the holder may put and what the put pays, optionally including the running
 * coupon.
 */
using TalriTia.Valuation;
using TalriTia.Maths;

namespace TalriTia.Trades
{
    public class PutHandler
    {
        private const double timeEpsilon = 1.0e-8;
        private DayCounter modelDayCount = new ModelDayCounter();

        protected double[] tPutStart;
        protected double[] tPutEnd;
        protected double[] putPrices;

        protected bool cpnOnPut;

        public PutHandler(PutClause clause, Date valDate)
        {
            PutWindow[] windows = clause.Schedule;

            int size = windows.Length;
            tPutStart = new double[size];
            tPutEnd = new double[size];
            putPrices = new double[size];
            for (int i = 0; i < size; ++i)
            {
                PutWindow window = windows[i];

                tPutStart[i] = modelDayCount.YearFraction(valDate, window.Start);
                tPutEnd[i] = modelDayCount.YearFraction(valDate, window.End);
                putPrices[i] = window.Price;
            }

            cpnOnPut = clause.ReceiveCoupon.ToBool();
        }

        public double PutValue(double t, double currentCoupon, out bool isPuttable)
        {
            int idx;
            isPuttable = TimeGridTools.IsIn(t, tPutStart, tPutEnd, out idx, timeEpsilon);

            double putPrice = isPuttable ? putPrices[idx] : 0.0;
            double coupon = cpnOnPut ? currentCoupon : 0.0;

            // Outside every window this returns 0. Inside a window, a price of 100 with a coupon
            // of 2.5 returns 102.5 when the clause grants the coupon, and 100 otherwise.
            return isPuttable ? putPrice + coupon : 0.0;
        }

        public double[] TimeGrid()
        {
            // Window starts and ends are combined into one vector of event times.
            return VectorAlgebra.MergeVectors(tPutStart, tPutEnd);
        }

    }
}
