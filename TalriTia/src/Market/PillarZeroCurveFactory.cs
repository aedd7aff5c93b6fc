/*
 * Builds a discount curve from pillar dates and discount factors, choosing the curve class and its
 * interpolation from a type string. Every branch ends the same way: the base date is set with the
 * default day counter before the pillars, because SetPillars throws if no base is set. An
 * unrecognised type throws before any curve is built.
 */
using TalriTia.Maths.Interpolations;

namespace TalriTia.Market
{
    public class PillarZeroCurveFactory
    {
        public static PillarZeroCurve Get(Date[] date, double[] df, Date baseDate, string type)
        {
            PillarZeroCurve curve = null;
            if (type == "LinearZeroRate")
            {
                curve = new PillarZeroCurveByZeroRate("Linear");
            }
            else if (type == "SplineZeroRate")
            {
                // Cubic spline on zero rates, with "FirstDerivative" boundary arguments of 0.0 at
                // both ends.
                Interpolation interp = new CubicSpline("FirstDerivative", 0.0, 
                                                       "FirstDerivative", 0.0, 
                                                       false, "Spline");
                curve = new PillarZeroCurveByZeroRate(interp);
            }
            else if (type == "PiecewiseConstantForward")
            {
                // Linear interpolation of the log discount factor gives a constant forward rate
                // between pillars.
                curve = new PillarZeroCurveByLogBond("Linear");
            }
            else if (type == "SplineLogBond")
            {
                curve = new PillarZeroCurveByLogBond("NaturalCubicSpline");
            }
            else if (type == "HermiteLogBond")
            {
                curve = new PillarZeroCurveByLogBond("Hermite");
            }
            else if (type == "LinearBond")
            {
                curve = new PillarZeroCurveByBond("Linear");
            }
            else if (type == "LinearLogBond")
            {
                // This class adds a node at time zero and creates its own interpolator, so no
                // interpolation name is passed.
                curve = new PillarZeroCurveLogLinear();
            }
            else
            {
                throw new System.Exception("Invalid curve type: " + type);
            }
            curve.SetBase(baseDate);
            curve.SetPillars(date, df);
            return curve;
        }
    }
}
