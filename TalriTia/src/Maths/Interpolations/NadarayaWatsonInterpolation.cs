/*
 * Estimates a value at (x, y) as a kernel-weighted average of matrix cells. Each cell's weight is
 * the kernel density at its Euclidean distance from (x, y), with the axes scaled by sx and sy.
 */
using System;
using TalriTia.Maths.Distributions;

namespace TalriTia.Maths.Interpolations
{
    public class NadarayaWatsonInterpolation
    {
        public double Interpolate(double x, double y, double sx, double sy, double[] xAxis
            , double[] yAxis, double[][] matrix, Distribution kernel)
        {
            int n = matrix.Length;
            int m = matrix[0].Length;
            double p_nominator = 0.0;
            double p_denominator = 0.0;

            for (int i=0; i<n; i++)
            {
                double p1 = Math.Pow((x - xAxis[i]) / sx, 2.0);
                for (int j = 0; j < m; j++)
                {
                    double p2 = Math.Pow((y - yAxis[j]) / sy, 2.0);
                    double p = Math.Sqrt(p1 + p2);
                    double d = kernel.Density(p);
                    p_nominator += d * matrix[i][j];
                    p_denominator += d;
                }
            }

            // If every density is zero this is 0/0 and gives NaN. xAxis needs at least
            // matrix.Length entries and yAxis at least matrix[0].Length.
            return p_nominator / p_denominator;
        }
    }
}
