/*
 * Builds a piecewise cubic Hermite interpolant. SetGridsSpecific derives one tangent per node from
 * the neighbouring secant slopes. It then turns these into per-segment coefficients, and every
 * evaluation computes a + b·dx + c·dx² + d·dx³ from a segment's left node. The coefficient arrays
 * are only filled there, so it must run before any evaluation, and it needs at least two grid
 * points because m[0] is read.
 */
using System;

namespace TalriTia.Maths.Interpolations
{
    public class HermiteSpline : Interpolation
    {
        const double epsilon = 1e-13;
        double[] a;
        double[] b;
        double[] c;
        double[] d;

        public HermiteSpline() { }

        protected override double InterpolateSpecific(double x)
        {
            int x_l = DoubleExtension.UpperBound(xGrid, x, epsilon) - 1;
            // c and d hold only n - 1 entries, so the final node is answered straight from yGrid
            // rather than from a segment polynomial.
            if (x.EqualTo(xGrid.Back(), epsilon)) return yGrid.Back(); 
            double dx = x - xGrid[x_l];
            return a[x_l] + b[x_l] * dx + c[x_l] * Math.Pow(dx, 2.0) + d[x_l] * Math.Pow(dx, 3.0);
        }

        protected override double ExtrapolateLeftSpecific(double x)
        {
            double dx = x - xGrid[0];
            return a[0] + b[0] * dx + c[0] * Math.Pow(dx, 2.0) + d[0] * Math.Pow(dx, 3.0);
        }

        protected override double ExtrapolateRightSpecific(double x)
        {
            // Right extrapolation continues the last segment's cubic beyond the final node, just
            // as the left side continues segment 0.
            int x_r = nGrid - 2;
            double dx = x - xGrid[x_r];
            return a[x_r] + b[x_r] * dx + c[x_r] * Math.Pow(dx, 2.0) + d[x_r] * Math.Pow(dx, 3.0);
        }

        protected override void SetGridsSpecific()
        {
            int n = xGrid.Length;
            double[] deltaX = new double[n - 1];
            double[] m = new double[n - 1]; //slopes between consecutive points.

            for (int i = 0; i < n - 1; i++)
            {
                deltaX[i] = xGrid[i + 1] - xGrid[i];
                m[i] = (yGrid[i + 1] - yGrid[i]) / deltaX[i];
            }

            // Each end tangent is the adjacent secant slope. An interior tangent blends both
            // neighbouring slopes, each weighted by the opposite interval's length: x 0,1,3 with y
            // 0,1,5 gives slopes 1 and 2, and t[1] = 1/3·2 + 2/3·1 = 4/3.
            double[] t = new double[n];
            for (int i = 0; i < n; i++)
            {
                if (i == 0) t[0] = m[0];
                else if (i == n - 1) t[n - 1] = m.Back();
                else
                {
                    double deltaXi = xGrid[i + 1] - xGrid[i - 1];
                    double w1 = deltaX[i - 1] / deltaXi * m[i];
                    double w2 = deltaX[i] / deltaXi * m[i - 1];
                    t[i] = w1 + w2;
                }
            }

            a = new double[n];
            b = new double[n];
            for (int i = 0; i < n; i++)
            {
                a[i] = yGrid[i];
                b[i] = t[i];
            }

            c = new double[n - 1];
            d = new double[n - 1];

            for (int i = 0; i < n - 1; i++)
            {
                // These coefficients make each cubic hit yGrid[i+1] with slope b[i+1] at the
                // segment's right end while starting at a[i] with slope b[i].
                c[i] = (3.0 * m[i] - b[i + 1] - 2.0 * b[i]) / deltaX[i];
                d[i] = (b[i + 1] + b[i] - 2.0 * m[i]) / Math.Pow(deltaX[i], 2.0);
            }
        }
    }

}
