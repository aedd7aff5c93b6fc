using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;

namespace TalriTia.Processes
{
    /// <summary>
    /// Square root sampling abstract class for exact sampling of a square-root process.
    /// </summary>
    public abstract class SquareRootSampling : SquareRootProcess
    {
        /// <summary>
        /// Needs sigma nonzero; sigma = 0 makes this infinite.
        /// </summary>
        private double four_sigma2;   // 4 / sigma^2
        protected double dof;

        /// <summary>
        /// Function that returns the distribution used to compute the discretization step.
        /// </summary>
        /// <param name="nc">Non-centrality parameter.</param>
        /// <returns>NonCentralChiSquareDistribution.</returns>
        protected abstract NonCentralChiSquareDistribution Distribution(double nc);

        /// <summary>
        /// Set the parameters of the square root process.
        /// </summary>
        /// <param name="theta_">Value of CIR process at infinite.</param>
        /// <param name="a_">Speed of mean reversion.</param>
        /// <param name="sigma_">Volatility.</param>
        public override void SetParameters(double theta_, double a_, double sigma_)
        {
            base.SetParameters(theta_, a_, sigma_);
            four_sigma2 = 4.0 / System.Math.Pow(sigma, 2.0);
            // Degrees of freedom are 4 a theta / sigma^2. For example, a = 0.5, theta = 0.04 and
            // sigma = 0.2 give 2.
            dof = four_sigma2 * aTheta;
        }

        /// <summary>
        /// Return the random value xe, given the previous value of the process xs. The time increment is dt.
        /// </summary>
        /// <param name="xs">Value of the square-root process at the previous time step.</param>
        /// <param name="dt">Time step.</param>
        /// <param name="dW">Normal random number.</param>
        /// <returns>Value of the square-root process at the next time step.</returns>
        public override double DiscretizeStep(double xs, double dt, double dW)
        {
            double adt = a * dt;
            double Edt = System.Math.Exp(-adt);
            // c = 4 / (sigma^2 B dt) = 4a / (sigma^2 (1 - exp(-a dt))), the scale of the
            // transition law.
            double c = four_sigma2 / (B(adt, Edt) * dt);
            // A negative previous value is floored at zero, so the noncentrality is never
            // negative.
            double nc = c * System.Math.Max(xs * Edt, 0.0);
            NonCentralChiSquareDistribution d = Distribution(nc);
            // The normal increment is mapped to a uniform, so the same Brownian path drives the
            // inversion.
            double U = NormalFunction.Cumulative(dW / System.Math.Sqrt(dt));
            return d.CumulativeInverse(U) / c;
        }
    }
    
    /// <summary>
    /// Quadratic-exponential discretization for square-root process.
    /// </summary>
    public class SquareRootQE : SquareRootSampling
    {
        /// <summary>
        /// Return the noncentral Chi-square distribution with the proper values.
        /// </summary>
        /// <param name="nc">Noncentrality parameter.</param>
        /// <returns>Noncentral Chi-square distribution.</returns>
        protected override NonCentralChiSquareDistribution Distribution(double nc)
        {
            // Only the construction arguments separate this class from SquareRootExact.
            return new NonCentralChiSquareDistribution(dof, nc, true, 10, 1.0E-8);
        }
    }

    /// <summary>
    /// Exact discretization for square-root process.
    /// </summary>
    public class SquareRootExact : SquareRootSampling
    {
        /// <summary>
        /// Return the noncentral Chi-square distribution with the proper values.
        /// </summary>
        /// <param name="nc">Noncentrality parameter.</param>
        /// <returns>Noncentral Chi-square distribution.</returns>
        protected override NonCentralChiSquareDistribution Distribution(double nc)
        {
            return new NonCentralChiSquareDistribution(dof, nc, false, 100, 1.0E-4);
        }
    }
}
