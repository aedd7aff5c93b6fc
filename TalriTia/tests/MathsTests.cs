using System;
using System.Linq;
using TalriTia.Maths;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Optimization;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Solvers;
using Xunit;

namespace TalriTia.Tests
{
    public class MathsTests
    {
        private class Lambda : Function
        {
            private readonly Func<double[], double> f;
            public Lambda(Func<double[], double> f_) { f = f_; }
            public override double Value(double x) { return f(new[] { x }); }
            public override double Value(double[] x) { return f(x); }
        }

        private static Interpolation Interpolation(string type, double[] x, double[] y, string extrapolation = "Specific")
        {
            Interpolation interpolation = InterpolationFactory.Get(type, extrapolation);
            interpolation.SetGrids(x, y);
            return interpolation;
        }

        [Fact]
        public void DistributionsFromFactory()
        {
            Distribution normal = DistributionFactory.Get("Normal", new[] { 0.0, 1.0 });
            Assert.Equal(0.9750021048517796, normal.Cumulative(1.96), 9);
            Assert.Equal(1.9599639845400536, normal.CumulativeInverse(0.975), 7);
            Assert.Equal(0.3989422804014327, normal.Density(0.0), 12);
            Assert.Equal(0.75, DistributionFactory.Get("Cauchy", new[] { 0.0, 1.0 }).Cumulative(1.0), 9);
            Assert.Throws<Exception>(() => DistributionFactory.Get("Unknown", new double[0]));
            // At its location the Levy density is 0, the limit from the right; LogNormal(x0, sigma)
            // has mean x0; Gamma(k = 2, theta = 3) has E[X^m] = 3^m (m + 1)!: 1, 6, 54, 648.
            Assert.Equal(0.0, DistributionFactory.Get("Levy", new[] { 1.0, 2.0 }).Density(1.0));
            Assert.Equal(100.0, DistributionFactory.Get("LogNormal", new[] { 100.0, 0.2 }).Moment(1));
            Assert.Equal(new[] { 1.0, 6, 54, 648 }, Enumerable.Range(0, 4).Select(m => new GammaDistribution(2.0, 3.0).Moment(m)));
            // With lambda < 0 the GHD admits |beta| = alpha, and up to 1e-8 above: its density
            // there is the limit from inside.
            Func<double, double> ghd = beta => DistributionFactory.Get("GHD", new[] { 0.0, 1.0, -1.5, 2.0, beta }).Density(0.3);
            Assert.Equal(ghd(2.0 - 2e-8), ghd(2.0), 6);
            Assert.Equal(ghd(2.0 - 2e-8), ghd(2.0 + 5e-9), 6);
        }

        // UpperBound is the position of the first item greater than x, past every repeated one.
        [Fact]
        public void UpperBoundStepsPastRepeatedValues()
        {
            Assert.Equal(4, new[] { 1.0, 2.0, 2.0, 2.0, 3.0 }.UpperBound(2.0));
            Assert.Equal(2, new[] { 0.5, 0.5 }.UpperBound(0.5));
            Assert.Equal(4, new[] { 1.0, 2.0, 2.0, 2.0, 3.0 }.UpperBound(2.0, 1e-8));
        }

        [Fact]
        public void NonCentralChiSquareQuadraticExponentialInverse()
        {
            // dof 1, nc 0: psi = 2, so the exponential form with a point mass 1/3 at zero applies.
            var qe = new NonCentralChiSquareDistribution(1.0, 0.0, true);
            Assert.Equal(0.0, qe.CumulativeInverse(0.1));
            Assert.Equal(-1.5 * Math.Log(0.75), qe.CumulativeInverse(0.5), 12);
        }

        [Fact]
        public void MultivariateNormalDensities()
        {
            // The default bivariate and trivariate are standard with zero correlations.
            Assert.Equal(0.25, new NormalDistribution2D().Cumulative(0.0, 0.0), 12);
            Assert.Equal(Math.Pow(2.0 * Math.PI, -1.5), new NormalDistribution3D().Density(0.0, 0.0, 0.0), 12);
            // In 4 dimensions a block-diagonal covariance factors into the 3D density times the 1D one.
            double[][] vcv3 = { new[] { 2.0, 0.5, 0.3 }, new[] { 0.5, 1.0, -0.2 }, new[] { 0.3, -0.2, 1.5 } };
            double[][] vcv4 = vcv3.Select(r => r.Concat(new[] { 0.0 }).ToArray()).Concat(new[] { new[] { 0.0, 0, 0, 2 } }).ToArray();
            double[] x = { 0.5, -0.3, 1.2, 0.4 };
            Assert.Equal(new NormalMultiVariate(new double[3], vcv3).Density(x) * new NormalDistribution(0.0, Math.Sqrt(2.0)).Density(0.4),
                new NormalMultiVariate(new double[4], vcv4).Density(x), 15);
        }

        [Fact]
        public void CubicSplinesFromFactory()
        {
            // Natural spline through y = x^3 at 0..3: second derivatives 0, 4.8, 16.8, 0 at the nodes.
            Interpolation natural = Interpolation("NaturalCubicSpline", new[] { 0.0, 1, 2, 3 }, new[] { 0.0, 1, 8, 27 });
            Assert.Equal(0.2, natural.Interpolate(0.5), 12);
            Assert.Equal(3.15, natural.Interpolate(1.5), 12);
            Assert.Equal(27.0, natural.Interpolate(3.0), 12);
            // FlatSpline: zero end slopes on the line y = 2x; node slopes 18/7, 12/7, 18/7 inside,
            // constant beyond the ends.
            Interpolation flat = Interpolation("FlatSpline", new[] { 0.0, 1, 2, 3, 4 }, new[] { 0.0, 2, 4, 6, 8 });
            Assert.Equal(19.0 / 28.0, flat.Interpolate(0.5), 12);
            Assert.Equal(8.0, flat.Interpolate(9.0), 12);
        }

        [Fact]
        public void MonotonicSplineKeepsFlatDataFlat()
        {
            double[] x = { 0.0, 1, 2, 3 }, y = { 0.0, 0, 1, 1 };
            // The plain natural spline dips below the data before rising; Hyman's filter stops it.
            Assert.True(Interpolation("NaturalCubicSpline", x, y).Interpolate(0.5) < 0.0);
            Interpolation monotonic = Interpolation("NaturalMonotonicCubicSpline", x, y);
            Assert.Equal(0.0, monotonic.Interpolate(0.5), 15);
            Assert.Equal(0.5, monotonic.Interpolate(1.5), 12);
            Assert.Equal(1.0, monotonic.Interpolate(2.5), 15);
        }

        [Fact]
        public void MonotoneConvexFromFactory()
        {
            // Averages 2, 4, 6, 8 of the line 1 + 2x over unit sections: the inner sections give the
            // line back; the end values are 1.5 * 2 - 0.5 * 3 = 1.5 and 1.5 * 8 - 0.5 * 7 = 8.5, held
            // to the right.
            double[] x = { 0.0, 1, 2, 3, 4 }, y = { 0.0, 2, 4, 6, 8 };
            Interpolation convex = Interpolation("MonotoneConvex", x, y);
            Assert.Equal(4.0, convex.Interpolate(1.5), 12);
            Assert.Equal(6.0, convex.Interpolate(2.5), 12);
            Assert.Equal(1.5, convex.Interpolate(0.0), 12);
            Assert.Equal(8.5, convex.Interpolate(6.0), 12);
            Assert.Equal(8.0, Interpolation("FlatMonotoneConvex", x, y).Interpolate(6.0), 12);

            // On uneven sections each keeps its average, and the curve is continuous at a knot.
            x = new[] { 0.0, 1, 2, 3, 5 };
            y = new[] { 0.0, 0.02, 0.03, 0.028, 0.035 };
            convex = Interpolation("MonotoneConvex", x, y);
            Function curve = new Lambda(t => convex.Interpolate(t[0]));
            for (int i = 1; i < x.Length; i++)
                Assert.Equal(y[i], new GaussLobatto(1e-12).Integrate(curve, x[i - 1], x[i]) / (x[i] - x[i - 1]), 9);
            Assert.Equal(convex.Interpolate(2.0 - 1e-9), convex.Interpolate(2.0 + 1e-9), 7);
        }

        [Fact]
        public void DifferentialEvolutionFromFactory()
        {
            Function objective = new Lambda(p => (p[0] - 1.0) * (p[0] - 1.0) + (p[1] + 2.0) * (p[1] + 2.0));
            double[] low = { -5.0, -5.0 }, up = { 5.0, 5.0 };
            Optimizer optimizer = OptimizerFactory.Get("DE", 200, 2);
            optimizer.SetInitializationRange(low, up);
            optimizer.SetInitialPopulation(new[] { new[] { 0.0, 0.0 } });
            double[] best = optimizer.Minimize(new Fitness(objective, new RangeConstraint(low, up), false)).Coordinate;
            Assert.Equal(1.0, best[0], 4);
            Assert.Equal(-2.0, best[1], 4);
        }

        // Metropolis moves and moving particles leave the current point worse than the best
        // ever found, which the record list tracks and Minimize must return.
        [Fact]
        public void AnnealingAndSwarmReturnBestEverPoint()
        {
            Function objective = new Lambda(p => (p[0] - 1.0) * (p[0] - 1.0) + (p[1] + 2.0) * (p[1] + 2.0));
            double[] low = { -5.0, -5.0 }, up = { 5.0, 5.0 };
            Optimizer[] optimizers = {
                new SimulatedAnnealing(100000, 50, new[] { 1.0, 1.0 }, new[] { 0.0, 0.0 }, true, 1.0),
                new ParticleSwarm(100000, 20, 10, new[] { 1.0, 1.0 }, 0.7, 1.5, 1.5) };
            foreach (Optimizer optimizer in optimizers)
            {
                optimizer.SetInitializationRange(low, up);
                optimizer.SetInitialPoint(new[] { 0.0, 0.0 });
                Point best = optimizer.Minimize(new Fitness(objective, new RangeConstraint(low, up), false));
                Assert.Equal(optimizer.GetRecord().Last().Fitness, best.Fitness);
                Assert.Equal(best.Fitness, objective.Value(best.Coordinate));
            }
        }

        [Fact]
        public void ZBrentFindsRoot()
        {
            ZBrent solver = new ZBrent(0.0, 2.0, 100, 1e-12);
            Assert.Equal(Math.Pow(2.0, 1.0 / 3.0), solver.Solve(new Lambda(t => t[0] * t[0] * t[0]), 2.0), 10);
        }

        [Theory]
        [InlineData("LU")]
        [InlineData("QR")]
        [InlineData("GMRES")]
        [InlineData("SVD")]
        public void LeastSquaresFitsQuadratic(string type)
        {
            double[][] X = Enumerable.Range(0, 6).Select(i => new[] { 0.5 * i }).ToArray();
            double[] Y = X.Select(p => 1.0 + 2.0 * p[0] + 3.0 * p[0] * p[0]).ToArray();
            LeastSquareFactory.Get(type).Regress(out double[] parameters, X, Y,
                RegressionFunctionFactory.GetRegressionFunctions(1, 2));
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, parameters.Select(p => Math.Round(p, 6)));
        }

        [Fact]
        public void SobolJoeKuoD5Points()
        {
            // The first points of the first three coordinates; with the origin, the first 2^12 - 1
            // points of every coordinate are the 4096 multiples of 1/4096: the table rows (and
            // beyond them the random initial numbers) all qualify.
            double[][] expected = {
                new[] { 0.5, 0.5, 0.5 }, new[] { 0.75, 0.25, 0.25 }, new[] { 0.25, 0.75, 0.75 },
                new[] { 0.375, 0.375, 0.625 }, new[] { 0.875, 0.875, 0.125 }, new[] { 0.625, 0.125, 0.875 } };
            const int dimension = 2100, n = 4095;
            Sobol sobol = new Sobol(dimension);
            double[] sum = new double[dimension];
            for (int k = 0; k < n; k++)
            {
                sobol.NextSequenceReal(out double[] u);
                if (k < expected.Length) Assert.Equal(expected[k], u.Take(3));
                for (int i = 0; i < dimension; i++) sum[i] += u[i];
            }
            Assert.All(sum, s => Assert.Equal(n / 2.0, s, 9));
        }

        [Fact]
        public void PrimitivePolynomialTableAgreesWithAltTable()
        {
            long[][] table = PrimitivePolyB2.PrimitivePolynomials;
            Assert.Equal(PrimitivePolyB2.N_MAX_DEGREE, table.Length);
            Assert.Equal(PrimitivePolyB2.PPMT_MAX_DIM, table.Sum(row => row.Length - 1));
            Assert.All(table, row => Assert.Equal(-1L, row.Last()));
            for (int d = 0; d < PrimitivePolyB2Alt.AltPrimitivePolynomials.Length; d++)
                Assert.Equal(PrimitivePolyB2Alt.AltPrimitivePolynomials[d].OrderBy(p => p), table[d].OrderBy(p => p));
        }

        [Fact]
        public void MersenneTwisterTenThousandthDraw()
        {
            // The 10000th draw of MT19937 seeded with 5489 is 4123659995.
            Assert.Equal(4123659995u, new MersenneTwister(1, 5489, 9999).NextInt());
        }

        [Fact]
        public void Integrators()
        {
            Function exp = new Lambda(t => Math.Exp(t[0]));
            Assert.Equal(Math.E - 1.0, new GaussLegendre(10).Integrate(exp, 0.0, 1.0), 12);
            Assert.Equal(1.0 - Math.E, new GaussLegendre(10).Integrate(exp, 1.0, 0.0), 12);
            Assert.Equal(2.0, new GaussLobatto().Integrate(new Lambda(t => Math.Sin(t[0])), 0.0, Math.PI), 12);
        }

        [Fact]
        public void SpecialFunctions()
        {
            Assert.Equal(0.5204998778130465, ErrorFunction.Get(0.5), 12);
            Assert.Equal(Math.Log(24.0), GammaFunction.Log(5.0), 9);
            Assert.Equal(1.0 / 12.0, BetaFunction.Function(2.0, 3.0), 9);
            Assert.Equal(1.2660658777520084, BesselFunction.ModifiedBesselI(1.0, 0.0), 9);
            Assert.Equal(1.9599639845400536, NormalFunction.CumulativeInverse(0.975), 7);
            // sqrt(1 + 1e-9 i) = 1 + 5e-10 i: |A| - a cancels to 0 in double.
            complex root = complex.Sqrt(new complex(1.0, 1e-9));
            Assert.Equal(1.0, root.R(), 15);
            Assert.Equal(0.5, root.I() * 1e9, 12);
        }

        [Fact]
        public void SingularValuesOfSingularMatrix()
        {
            // A zero first column leaves a zero on the bidiagonal; the nonzero 2x2 block
            // [[-2, 0], [-2, 2]] has singular values sqrt(5) + 1 and sqrt(5) - 1.
            var svd = new SVDecomposition(new[] { new[] { 0.0, -2, 0 }, new[] { 0.0, 0, 0 }, new[] { 0.0, -2, 2 } });
            double[] expected = { Math.Sqrt(5.0) + 1.0, Math.Sqrt(5.0) - 1.0, 0.0 };
            for (int i = 0; i < 3; i++)
                Assert.Equal(expected[i], svd.GetSV(i), 12);
        }

        // Gauss-Hermite sums f at its nodes, the weight exp(-x^2) left out: tabled (3) and
        // computed (9, 12, 16, 30) orders integrate (1 + x^2) exp(-x^2) and cos(x) exp(-x^2) over
        // the real line.
        [Fact]
        public void GaussHermiteIntegratesAgainstExpMinusXSquared()
        {
            foreach (int n in new[] { 3, 9, 12, 16, 30 })
            {
                var rule = new GaussHermite(n);
                Assert.Equal(1.5 * Math.Sqrt(Math.PI), rule.Integrate(new Lambda(t => 1.0 + t[0] * t[0]), -1.0, 1.0), 12);
                if (n > 3) Assert.Equal(Math.Sqrt(Math.PI) * Math.Exp(-0.25), rule.Integrate(new Lambda(t => Math.Cos(t[0])), -1.0, 1.0), 12);
            }
        }
    }
}
