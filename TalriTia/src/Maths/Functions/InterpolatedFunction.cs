using TalriTia.Maths.Interpolations;


namespace TalriTia.Maths.Functions
{
    /// <summary>
    /// Function built with an Interpolation object
    /// </summary>
    public class InterpolatedFunction: Function
    {
        Interpolation interpolation;
        /// <summary>
        /// The boundary arguments request a first derivative of 0 at both ends. Outside the grid
        /// the value is held constant.
        /// </summary>
        public InterpolatedFunction(double[] xGrid, double[] yGrid)
        {
            // NOTE: we mimic Boost's Cubic Spline
            interpolation = new CubicSpline("FirstDerivative", 0, "FirstDerivative", 0,
               false, "Spline");

            interpolation.SetExtrapolation("Constant");
            interpolation.SetGrids(xGrid, yGrid);
        }
        public override double Value(double x)
        {
            return interpolation.Interpolate(x);
        }
    }
}
