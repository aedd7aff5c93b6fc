/*
 * One section of a piecewise function whose value stays fixed, so its primitive grows linearly
 * from the integral already reached at xPrev.
 */
namespace TalriTia.Maths.Interpolations
{
    class EverywhereConstantHelper : ISectionHelper
    {
        private double value_;
        private double prevPrimitive_;
        private double xPrev_;

        public EverywhereConstantHelper(double value, double prevPrimitive, double xPrev)
        {
            value_ = value;
            prevPrimitive_ = prevPrimitive;
            xPrev_ = xPrev;
        }
        public double Value(double x) { return value_; }
        /// <summary>
        /// For example, value 2, prevPrimitive 5 and xPrev 1 give 5 + (3 - 1) * 2 = 9 at x = 3.
        /// </summary>
        public double Primitive(double x) { return prevPrimitive_ + (x - xPrev_) * value_; }

        public double FNext() { return value_; }
    }
}
