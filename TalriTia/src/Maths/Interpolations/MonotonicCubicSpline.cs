/*
 * Two preset cubic splines: one forwards the caller's boundary conditions with the base flag true,
 * the other fixes zero second derivatives at both ends with it false.
 */
namespace TalriTia.Maths.Interpolations
{
    public class MonotonicCubicSpline : CubicSpline
    {
        public MonotonicCubicSpline(string leftCondition_, double leftValue_ 
            , string rightCondition_, double rightValue_) 
            : base(leftCondition_, leftValue_, rightCondition_, rightValue_, true, "Spline") { }
    }

    public class NaturalCubicSpline : CubicSpline
    {
        public NaturalCubicSpline() 
            : base("SecondDerivative", 0.0, "SecondDerivative", 0.0, false, "Spline") { }
    }

}
