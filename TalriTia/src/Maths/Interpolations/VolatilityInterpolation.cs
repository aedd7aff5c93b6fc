/*
 * Interpolates volatility through total variance. SetGridsSpecific turns the given volatilities
 * into variances vol²·t, adding a zero point at time 0 if the grid does not start there. It fits a
 * NaturalMonotonicCubicSpline through those variances, then replaces xGrid and yGrid with the
 * extended times and their volatilities. Any x is answered as sqrt(variance/x), and extrapolation
 * is switched to "Specific": zero on the left, the last volatility on the right.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia.Maths.Interpolations
{
    public class VolatilityInterpolation : Interpolation
    {
        double epsilon = 1.0000000000000002e-14;
        double[] timeGrid;
        double[] varianceGrid;
        Interpolation varianceInterpolation;

        public VolatilityInterpolation(double epsilon_ = 1.0000000000000002e-14)
        {
            epsilon = epsilon_;
            varianceInterpolation = new NaturalMonotonicCubicSpline();
        }

        protected override void SetGridsSpecific()
        {
            CreateVariance();
            varianceInterpolation.SetGrids(timeGrid, varianceGrid);
            xGrid = timeGrid.Copy();
            nGrid = xGrid.Length;
            yGrid = new double[nGrid];
            for (int i=0; i<nGrid; i++)
            {
                double v;
                double t;
                double t_ = 100.0 * epsilon;
                // At time zero, sqrt(v/t) would divide by zero, so that node's volatility is read
                // from the variance spline at the small time 100·epsilon instead.
                if (timeGrid[i].EqualTo(0.0, t_))
                {
                    t = t_;
                    v = varianceInterpolation.Interpolate(t);
                }
                else
                {
                    t = timeGrid[i];
                    v = varianceGrid[i];
                }
                yGrid[i] = Math.Sqrt(v / t);
            }

            SetExtrapolation("Specific");
        }

        protected override double InterpolateSpecific(double x)
        {
            double v = varianceInterpolation.Interpolate(x);
            if (v < 0.0) throw new Exception("Negative variance in volatility interpolation");
            double result;
            // At zero the ratio is undefined, so the stored node volatility yGrid[0] is returned.
            if (x.EqualTo(0.0, epsilon))
                result = yGrid[0];
            else result = Math.Sqrt(v / x);

            return result;
        }

        protected override double ExtrapolateLeftSpecific(double x)
        {
            return 0.0;
        }

        protected override double ExtrapolateRightSpecific(double x)
        {
            return yGrid.Back();
        }

        private void CreateVariance()
        {
            List<double> times = new List<double>();
            List<double> variances = new List<double>();
            // For example, times 1 and 2 with vols 0.2 and 0.25 become times 0, 1, 2 and variances
            // 0, 0.04, 0.125.
            if(!xGrid[0].EqualTo(0.0, epsilon))
            {
                times.Add(0.0);
                variances.Add(0.0);
            }
            for (int i=0; i<nGrid; i++)
            {
                double time_i = xGrid[i];
                double vol_i = yGrid[i];
                times.Add(time_i);
                variances.Add(vol_i * vol_i * time_i);
            }

            timeGrid = times.ToArray();
            varianceGrid = variances.ToArray();
        }
    }
}
