/*
 * Gives a kernel density estimate from a copied sample z with bandwidth h and a Gaussian or
 * Epanechnikov kernel. Density and cumulative are sample averages of the kernel's density and
 * cumulative at (x - z[i]) / h. The inverse uses the base class's ZBrent search, because the
 * Epanechnikov kernel has no inverse of its own. The base location and scale keep their defaults
 * of 0 and 1, so the search bracket is fixed at [-100, 100] in absolute x.
 */
using System;
using TalriTia.Maths;

namespace TalriTia.Maths.Distributions
{
    public class KDEDistribution : Distribution
    {
        private readonly double h;
        private readonly double nd;
        private readonly double[] z;
        private readonly int n;
        private readonly Distribution kernel;

        public KDEDistribution(double h_, double[] z_, string kernelType)
        {
            h = h_;
            // The sample is copied, so later edits to the caller's array do not shift the
            // estimate.
            z = z_.Copy();
            n = z.Length;

            switch (kernelType)
            {
                case "Gaussian":
                    kernel = new NormalDistribution();
                    break;
                case "Epanechnikov":
                    kernel = new EpanechnikovDistribution();
                    break;
                default:
                    throw new Exception("Unknown kernel type in KDE distribution");
            }

            nd = n;

            SetInversionZBrent(100, 1e-9, -100, 100);
        }

        public override double Density(double x)
        {
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                // The kernel density is evaluated in bandwidth units, so the sum is divided by h
                // once at the end to return to a density in x.
                sum += kernel.Density((x - z[i]) / h);
            }
            return sum / h / nd;
        }

        public override double Cumulative(double x)
        {
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                sum += kernel.Cumulative((x - z[i]) / h);
            }
            // No division by h here, since cumulatives are unitless; for example one sample at 0
            // with a Gaussian kernel gives 0.5 at x = 0.
            return sum / nd;
        }
    }
}
