using System;
using TalriTia.Maths.Solvers;

namespace TalriTia.Maths.Interpolations
{
    /// <summary>
    /// C2 cubic spline through the grid points. Each end takes a "FirstDerivative" or a
    /// "SecondDerivative" condition with its value; "Spline" is the one slope scheme. With
    /// monotonic set, the node slopes go through Hyman's filter, so the curve keeps the direction
    /// of the data wherever the data is monotone (it is then C1 only). Extrapolation extends the
    /// end cubics.
    /// </summary>
    public class CubicSpline : Interpolation
    {
        private enum Boundary { FirstDerivative, SecondDerivative };

        private Boundary leftCondition, rightCondition;
        private double leftValue, rightValue;
        private bool monotonic;
        private double[] slope;         // first derivative at each node
        private double[] b, c;          // section i: y[i] + slope[i] dx + b[i] dx^2 + c[i] dx^3

        public CubicSpline(string leftCondition_, double leftValue_,
                           string rightCondition_, double rightValue_,
                           bool monotonic_, string type)
        {
            if (type != "Spline")
                throw new Exception("Invalid cubic spline type: " + type);
            leftCondition = ToBoundary(leftCondition_);
            rightCondition = ToBoundary(rightCondition_);
            leftValue = leftValue_;
            rightValue = rightValue_;
            monotonic = monotonic_;
        }

        private static Boundary ToBoundary(string condition)
        {
            if (condition == "FirstDerivative") return Boundary.FirstDerivative;
            if (condition == "SecondDerivative") return Boundary.SecondDerivative;
            throw new Exception("Invalid cubic spline boundary condition: " + condition);
        }

        protected override void SetGridsSpecific()
        {
            int n = nGrid;
            double[] dx = new double[n - 1];
            double[] s = new double[n - 1];     // slopes of the chords
            for (int i = 0; i < n - 1; i++)
            {
                dx[i] = xGrid[i + 1] - xGrid[i];
                s[i] = (yGrid[i + 1] - yGrid[i]) / dx[i];
            }

            // Node slopes making the second derivative continuous: rows 1 to n-2 are
            // dx[i] m[i-1] + 2 (dx[i-1] + dx[i]) m[i] + dx[i-1] m[i+1] = 3 (dx[i] s[i-1] + dx[i-1] s[i]),
            // divided by dx[i-1] + dx[i]; the first and last rows hold the end conditions.
            double[] lower = new double[n], diag = new double[n], upper = new double[n], rhs = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double w = dx[i - 1] + dx[i];
                lower[i] = dx[i] / w;
                diag[i] = 2.0;
                upper[i] = dx[i - 1] / w;
                rhs[i] = 3.0 * (dx[i] * s[i - 1] + dx[i - 1] * s[i]) / w;
            }
            if (leftCondition == Boundary.FirstDerivative)
            {
                diag[0] = 1.0;
                rhs[0] = leftValue;
            }
            else
            {
                // 2 m[0] + m[1] = 3 s[0] - y''(x[0]) dx[0] / 2
                diag[0] = 2.0;
                upper[0] = 1.0;
                rhs[0] = 3.0 * s[0] - 0.5 * leftValue * dx[0];
            }
            if (rightCondition == Boundary.FirstDerivative)
            {
                diag[n - 1] = 1.0;
                rhs[n - 1] = rightValue;
            }
            else
            {
                // m[n-2] + 2 m[n-1] = 3 s[n-2] + y''(x[n-1]) dx[n-2] / 2
                lower[n - 1] = 1.0;
                diag[n - 1] = 2.0;
                rhs[n - 1] = 3.0 * s[n - 2] + 0.5 * rightValue * dx[n - 2];
            }
            new TriDiagonal().Solve(lower, diag, upper, rhs, out slope);

            if (monotonic)
            {
                // Hyman's filter: a slope takes the sign of the chords beside it and at most three
                // times the smaller of them; at a local extremum of the data it is zero.
                for (int i = 0; i < n; i++)
                {
                    double sLeft = s[Math.Max(i - 1, 0)];
                    double sRight = s[Math.Min(i, n - 2)];
                    if (sLeft * sRight <= 0.0)
                        slope[i] = 0.0;
                    else if (sLeft > 0.0)
                        slope[i] = Math.Min(Math.Max(0.0, slope[i]), 3.0 * Math.Min(sLeft, sRight));
                    else
                        slope[i] = Math.Max(Math.Min(0.0, slope[i]), 3.0 * Math.Max(sLeft, sRight));
                }
            }

            // Each section's cubic meets both node values and both node slopes.
            b = new double[n - 1];
            c = new double[n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                b[i] = (3.0 * s[i] - slope[i + 1] - 2.0 * slope[i]) / dx[i];
                c[i] = (slope[i + 1] + slope[i] - 2.0 * s[i]) / (dx[i] * dx[i]);
            }
        }

        private double Section(int i, double x)
        {
            double dx = x - xGrid[i];
            return yGrid[i] + dx * (slope[i] + dx * (b[i] + dx * c[i]));
        }

        protected override double InterpolateSpecific(double x)
        {
            // The last node belongs to the last section.
            int i = Math.Min(xGrid.UpperBound(x) - 1, nGrid - 2);
            return Section(i, x);
        }

        protected override double ExtrapolateLeftSpecific(double x)
        {
            return Section(0, x);
        }

        protected override double ExtrapolateRightSpecific(double x)
        {
            return Section(nGrid - 2, x);
        }
    }
}
