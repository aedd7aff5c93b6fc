using System;

namespace TalriTia.Maths.Interpolations
{
    /// <summary>
    /// Section [xPrev, xNext] of a curve whose average over the section is fAverage, as Hagan and
    /// West shape it where the quadratic would overshoot. With s the position scaled to [0, 1], g
    /// runs from gPrev down or up to the level at s = eta along a parabola, stays there, and goes
    /// on along a second parabola to gNext: g(s) = level + (gPrev - level) ((eta - s) / eta)^2
    /// before eta and level + (gNext - level) ((s - eta) / (1 - eta))^2 after it. The caller picks
    /// eta and level so that g integrates to zero over the section (level = gPrev leaves the first
    /// part flat, level = gNext the second).
    /// </summary>
    class ConvexMonotoneHelper : ISectionHelper
    {
        private double xPrev_, length_;
        private double fAverage_, gPrev_, gNext_;
        private double eta_, level_;
        private double prevPrimitive_;

        public ConvexMonotoneHelper(double xPrev, double xNext, double fAverage, double gPrev, double gNext,
            double eta, double level, double prevPrimitive)
        {
            xPrev_ = xPrev;
            length_ = xNext - xPrev;
            fAverage_ = fAverage;
            gPrev_ = gPrev;
            gNext_ = gNext;
            eta_ = eta;
            level_ = level;
            prevPrimitive_ = prevPrimitive;
        }
        public double Value(double x)
        {
            double s = (x - xPrev_) / length_;
            double g = level_;
            if (s < eta_)
                g += (gPrev_ - level_) * Math.Pow((eta_ - s) / eta_, 2.0);
            else if (s > eta_)
                g += (gNext_ - level_) * Math.Pow((s - eta_) / (1.0 - eta_), 2.0);
            return fAverage_ + g;
        }
        public double Primitive(double x)
        {
            double s = (x - xPrev_) / length_;
            double integral = level_ * s;
            if (eta_ > 0.0)
                integral += (gPrev_ - level_) * (Math.Pow(eta_, 3.0) - Math.Pow(eta_ - Math.Min(s, eta_), 3.0))
                    / (3.0 * eta_ * eta_);
            if (s > eta_)
                integral += (gNext_ - level_) * Math.Pow(s - eta_, 3.0) / (3.0 * Math.Pow(1.0 - eta_, 2.0));
            return prevPrimitive_ + length_ * (fAverage_ * s + integral);
        }
        public double FNext() { return fAverage_ + gNext_; }
    }
}
