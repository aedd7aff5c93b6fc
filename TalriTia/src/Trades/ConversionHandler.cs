/*
 * Turns a conversion clause into windows of model time, each with a trigger level. A valuation can
 * then ask at time t whether conversion is allowed, at what trigger, and whether the coupon is
 * received on conversion.
 */
using TalriTia.Valuation;
using TalriTia.Maths;

namespace TalriTia.Trades
{
    public class ConversionHandler
    {
        private const double timeEpsilon = 1.0e-8;
        private DayCounter modelDayCount = new ModelDayCounter();

        protected double[] tConvStart;
        protected double[] tConvEnd;
        protected double[] triggers;

        protected bool cpnOnConversion;

        public ConversionHandler(ConversionClause clause, Date valDate)
        {
            ConversionWindow[] windows = clause.Schedule;

            int size = windows.Length;
            tConvStart = new double[size];
            tConvEnd = new double[size];
            triggers = new double[size];
            for (int i = 0; i < size; ++i)
            {
                ConversionWindow window = windows[i];

                tConvStart[i] = modelDayCount.YearFraction(valDate, window.Start);
                tConvEnd[i] = modelDayCount.YearFraction(valDate, window.End);
                triggers[i] = window.Level;
            }

            cpnOnConversion = clause.ReceiveCoupon.ToBool();
        }

        public void Get(double t, out bool isConvertible, out double trigger)
        {
            int idx;
            // Outside every window isConvertible is false and the trigger is reported as 0.
            isConvertible = TimeGridTools.IsIn(t, tConvStart, tConvEnd, out idx, timeEpsilon);

            trigger = isConvertible ? triggers[idx] : 0.0;
        }

        public double ConversionCoupon(double currentCoupon)
        {
            // Returns the running coupon only when the clause grants it, and 0 otherwise.
            return cpnOnConversion ? currentCoupon : 0.0;
        }

        public double[] TimeGrid()
        {
            // Window starts and ends are combined into one vector of event times.
            return VectorAlgebra.MergeVectors(tConvStart, tConvEnd);
        }
    }
}
