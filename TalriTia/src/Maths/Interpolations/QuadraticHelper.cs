namespace TalriTia.Maths.Interpolations
{
    /// <summary>
    /// Section [xPrev, xNext] of a curve whose average over the section is fAverage: the
    /// quadratic that starts at fAverage + gPrev and ends at fAverage + gNext. With s the position
    /// scaled to [0, 1], g(s) = gPrev (1 - 4s + 3s^2) + gNext (3s^2 - 2s), whose integral over the
    /// section is zero.
    /// </summary>
    class QuadraticHelper : ISectionHelper
    {
        private double xPrev_, length_;
        private double fAverage_, gPrev_, gNext_;
        private double prevPrimitive_;

        public QuadraticHelper(double xPrev, double xNext, double fAverage, double gPrev, double gNext,
            double prevPrimitive)
        {
            xPrev_ = xPrev;
            length_ = xNext - xPrev;
            fAverage_ = fAverage;
            gPrev_ = gPrev;
            gNext_ = gNext;
            prevPrimitive_ = prevPrimitive;
        }
        public double Value(double x)
        {
            double s = (x - xPrev_) / length_;
            return fAverage_ + gPrev_ * (1.0 - 4.0 * s + 3.0 * s * s) + gNext_ * (3.0 * s * s - 2.0 * s);
        }
        public double Primitive(double x)
        {
            double s = (x - xPrev_) / length_;
            return prevPrimitive_ + length_ * (fAverage_ * s + gPrev_ * s * (1.0 - 2.0 * s + s * s)
                + gNext_ * s * s * (s - 1.0));
        }
        public double FNext() { return fAverage_ + gNext_; }
    }
}
