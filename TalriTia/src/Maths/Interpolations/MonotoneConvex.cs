using System;

namespace TalriTia.Maths.Interpolations
{
    /// <summary>
    /// Hagan and West's monotone convex interpolation of a forward curve. yGrid[i], for i >= 1, is
    /// the average of the curve over [xGrid[i-1], xGrid[i]] (a discrete forward); yGrid[0] is not
    /// read. The curve keeps those averages, is continuous, and between nodes takes the quadratic
    /// shape or the convex monotone one of Hagan and West, blended with the weight quadraticity.
    /// monotonicity, from 0 to 1, keeps the turning point eta of the convex monotone shape within
    /// [(1 - monotonicity) / 2, (1 + monotonicity) / 2]; 1 leaves it free. forcePositive bounds
    /// the node values by 0 and twice the smaller average beside them, which keeps the curve
    /// positive inside the grid for positive averages. flatFinalPeriod makes the last section
    /// constant. Right of the grid the curve stays at its last value; left of it the first
    /// section's shape goes on.
    /// </summary>
    public class MonotoneConvex : Interpolation
    {
        private double quadraticity;
        private double monotonicity;
        private bool forcePositive;
        private bool flatFinalPeriod;
        private ISectionHelper[] sections;      // sections[i - 1] covers [xGrid[i-1], xGrid[i]]
        private ISectionHelper rightHelper;

        public MonotoneConvex(double quadraticity_, double monotonicity_, bool forcePositive_,
                              bool flatFinalPeriod_)
        {
            quadraticity = quadraticity_;
            monotonicity = monotonicity_;
            forcePositive = forcePositive_;
            flatFinalPeriod = flatFinalPeriod_;
        }

        protected override void SetGridsSpecific()
        {
            int n = nGrid;
            sections = new ISectionHelper[n - 1];
            if (n == 2)
            {
                sections[0] = new EverywhereConstantHelper(yGrid[1], 0.0, xGrid[0]);
                rightHelper = sections[0];
                return;
            }

            // Node values: inside, the averages of the two sections beside the node joined
            // linearly between the sections' midpoints; at the ends, the value that makes the end
            // section's slope at its midpoint match its neighbour's.
            double[] f = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double dxPrev = xGrid[i] - xGrid[i - 1];
                double dx = xGrid[i + 1] - xGrid[i];
                f[i] = (dxPrev * yGrid[i + 1] + dx * yGrid[i]) / (dxPrev + dx);
            }
            f[0] = 1.5 * yGrid[1] - 0.5 * f[1];
            f[n - 1] = 1.5 * yGrid[n - 1] - 0.5 * f[n - 2];
            if (forcePositive)
            {
                f[0] = Math.Min(Math.Max(f[0], 0.0), 2.0 * yGrid[1]);
                for (int i = 1; i < n - 1; i++)
                    f[i] = Math.Min(Math.Max(f[i], 0.0), 2.0 * Math.Min(yGrid[i], yGrid[i + 1]));
                f[n - 1] = Math.Min(Math.Max(f[n - 1], 0.0), 2.0 * yGrid[n - 1]);
            }

            double b2 = (1.0 + monotonicity) / 2.0;
            double b3 = (1.0 - monotonicity) / 2.0;
            double primitive = 0.0;
            int last = flatFinalPeriod ? n - 2 : n - 1;
            for (int i = 1; i <= last; i++)
            {
                double x0 = xGrid[i - 1], x1 = xGrid[i], fd = yGrid[i];
                double g0 = f[i - 1] - fd, g1 = f[i] - fd;
                ISectionHelper quadratic = new QuadraticHelper(x0, x1, fd, g0, g1, primitive);
                ISectionHelper convex = null;
                double weight = quadraticity;

                if ((Math.Abs(g0) < 1.0e-14 && Math.Abs(g1) < 1.0e-14)
                    || (g0 > 0.0 && g1 <= -0.5 * g0 && g1 >= -2.0 * g0)
                    || (g0 < 0.0 && g1 >= -0.5 * g0 && g1 <= -2.0 * g0))
                {
                    // The quadratic stays within the end values: it is taken alone.
                    weight = 1.0;
                }
                else if ((g0 < 0.0 && g1 > -2.0 * g0) || (g0 > 0.0 && g1 < -2.0 * g0))
                {
                    // Flat at g0, then a parabola to g1.
                    double eta = (g1 + 2.0 * g0) / (g1 - g0);
                    convex = eta < b2 ? new ConvexMonotoneHelper(x0, x1, fd, g0, g1, eta, g0, primitive)
                                      : TwoSided(x0, x1, fd, g0, g1, b2, primitive);
                }
                else if ((g0 > 0.0 && g1 < 0.0 && g1 > -0.5 * g0) || (g0 < 0.0 && g1 > 0.0 && g1 < -0.5 * g0))
                {
                    // A parabola from g0, then flat at g1.
                    double eta = 3.0 * g1 / (g1 - g0);
                    convex = eta > b3 ? new ConvexMonotoneHelper(x0, x1, fd, g0, g1, eta, g1, primitive)
                                      : TwoSided(x0, x1, fd, g0, g1, b3, primitive);
                }
                else
                {
                    // g0 and g1 on the same side: down to a level and back up (or the reverse).
                    double eta = Math.Max(Math.Min(g1 / (g0 + g1), b2), b3);
                    convex = TwoSided(x0, x1, fd, g0, g1, eta, primitive);
                }

                if (weight == 1.0)
                    sections[i - 1] = quadratic;
                else if (weight == 0.0)
                    sections[i - 1] = convex;
                else
                    sections[i - 1] = new ComboHelper(quadratic, convex, weight);
                primitive += fd * (x1 - x0);
            }

            if (flatFinalPeriod)
            {
                sections[n - 2] = new EverywhereConstantHelper(yGrid[n - 1], primitive, xGrid[n - 2]);
                rightHelper = sections[n - 2];
            }
            else
                rightHelper = new EverywhereConstantHelper(sections[n - 2].Value(xGrid[n - 1]), primitive, xGrid[n - 1]);
        }

        // The level that gives a zero integral for a turning point eta chosen by the caller.
        private static ISectionHelper TwoSided(double x0, double x1, double fd, double g0, double g1,
            double eta, double primitive)
        {
            double level = -(g0 * eta + g1 * (1.0 - eta)) / 2.0;
            return new ConvexMonotoneHelper(x0, x1, fd, g0, g1, eta, level, primitive);
        }

        protected override double InterpolateSpecific(double x)
        {
            // A node belongs to the section on its right; the last node to the last section.
            int i = Math.Min(xGrid.UpperBound(x), nGrid - 1);
            return sections[i - 1].Value(x);
        }

        protected override double ExtrapolateLeftSpecific(double x)
        {
            return sections[0].Value(x);
        }

        protected override double ExtrapolateRightSpecific(double x)
        {
            return rightHelper.Value(x);
        }
    }
}
