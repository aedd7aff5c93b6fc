/*
 * Base for one-dimensional quadrature rules over [a, b]. IntegrateVector builds an
 * InterpolatedFunction from grid points and integrates it with the subclass's rule.
 */
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Integration
{
    public abstract class Integrator
    {
        // Abstract methods
        public abstract double Integrate(Function f, double a, double b);


        public double IntegrateVector(double[] xGrid, double[] yGrid, double xa, double xb)
        {
            Function f = new InterpolatedFunction(xGrid, yGrid);

            return Integrate(f, xa, xb);
        }
    }
}
