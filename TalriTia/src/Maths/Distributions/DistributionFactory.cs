/*
 * Builds a distribution from a type name and a flat parameter array, reading parameters by
 * position from x. The parameter count depends on the type; "Historical" instead passes the whole
 * array as sample data. An unknown name throws. An array shorter than the chosen case needs fails
 * with the runtime's index exception before any distribution is built.
 */
using System;

namespace TalriTia.Maths.Distributions
{
    public class DistributionFactory
    {
        // ReSharper disable once CyclomaticComplexity
        public static Distribution Get(string type, double[] x)
        {
            Distribution d = null;
            switch (type)
            {
                case "Cauchy":
                    d = new CauchyDistribution(x[0], x[1]);
                    break;
                case "ChiSquare":
                    d = new ChiSquareDistribution(x[0]);
                    break;
                // "Gamma" yields the displaced form, with x[0] as location, x[1] as scale and x[2]
                // as shape.
                case "Gamma":
                    d = new DisplacedGammaDistribution(x[0], x[1], x[2]);
                    break;
                case "GEV":
                    d = new GeneralizedExtremeValueDistribution(x[0], x[1], x[2]);
                    break;
                case "GHD":
                    d = new HyperbolicDistribution(x[0], x[1], x[2], x[3], x[4]);
                    break;
                case "GPD":
                    d = new ParetoDistribution(x[0], x[1], x[2]);
                    break;
                case "Laplace":
                    d = new LaplaceDistribution(x[0], x[1]);
                    break;
                case "Levy":
                    d = new LevyDistribution(x[0], x[1]);
                    break;
                case "LogNormal":
                    d = new LogNormalDistribution(x[0], x[1]);
                    break;
                case "NIG":
                    d = new NormalInverseGaussianDistribution(x[0], x[1], x[2], x[3]);
                    break;
                case "NonCentralChiSquare":
                    // Only the first two parameters come from x; the flag, the 10 and the 1e-8 are
                    // fixed for every caller.
                    d = new NonCentralChiSquareDistribution(x[0], x[1], false, 10, 1e-8);
                    break;
                case "Normal":
                    d = new NormalDistribution(x[0], x[1]);
                    break;
                case "StudentT":
                    d = new StudentTDistribution(x[0], x[1], x[2]);
                    break;
                case "Stable":
                    d = new StableDistribution(x[0], x[1], x[2], x[3]);
                    break;
                case "SStudentTAas":
                    d = new SkewedStudentTAasDistribution(x[0], x[1], x[2], x[3]);
                    break;
                case "SStudentT":
                    d = new SkewedStudentTBiPatchDistribution(x[0], x[1], x[2], x[3], x[4]);
                    break;
                case "Historical":
                    // Here x is the sample itself, so its length is not fixed.
                    d = new HistoricalDistribution(x);
                    break;
                default:
                    throw new Exception("Invalid parametric distribution type: " + type);
            }
            return d;
        }
    }
}
