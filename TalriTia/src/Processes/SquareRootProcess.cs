using System;

namespace TalriTia.Processes
{
    /// <summary>
    /// Factory for creation of square-root processes.
    /// </summary>
    public class SquareRootProcessFactory
    {
        /// <summary>
        /// Get the Square-Root process.
        /// </summary>
        /// <param name="type">Type of the square root process.</param>
        /// <returns>Square-Root process.</returns>
        public static SquareRootProcess Get(string type)
        {
            // Names are exact and case-sensitive.
            switch (type)
            {
                case "Euler":
                    return new SquareRootEuler();
                case "Milstein":
                    return new SquareRootMilstein();
                case "ExactChiSquare":
                    return new SquareRootExact();
                case "QuadraticExponential":
                    return new SquareRootQE();
                default:
                    throw new Exception("Invalid square-root process discretization: " + type);
            }
        }
    }
    
    /// <summary>
    /// Abstract class for square-root process.
    /// </summary>
    public abstract class SquareRootProcess
    {
        /// <summary>
        /// Short-rate mean reversion.
        /// </summary>
        protected double a;

        /// <summary>
        /// Short-rate nu.
        /// </summary>
        protected double sigma;

        /// <summary>
        /// Auxiliar variable to improve performance by avoiding computing a*theta repeatedly.
        /// </summary>
        protected double aTheta;

        /// <summary>
        /// Epsilon to avoid division by zero of if statements.
        /// </summary>
        private const double eps = 1.0E-4;

        /// <summary>
        /// Abstract function to return the value of the square root process at the next time step, given the value
        /// of this process at the previous one (xs) and the time difference dt.
        /// </summary>
        /// <param name="xs">Xs square-root process at time s.</param>
        /// <param name="dt">Time step (t - s).</param>
        /// <param name="dW">Normal random number.</param>
        /// <returns>Xt(s) at time t.</returns>
        public abstract double DiscretizeStep(double xs, double dt, double dW);

        /// <summary>
        /// Set the parameters of the square root process.
        /// </summary>
        /// <param name="theta_">Value of CIR process at infinite.</param>
        /// <param name="a_">Speed of mean reversion.</param>
        /// <param name="sigma_">Volatility.</param>
        public virtual void SetParameters(double theta_, double a_, double sigma_)
        {
            a = a_;
            sigma = sigma_;
            // a * theta is cached here, so SetParameters must run before any step.
            aTheta = a * theta_;
        }

        /// <summary>
        /// Compute the auxiliary function of the CIR analytical formulas, B(t,T).
        /// </summary>
        /// <param name="adt">Mean reversion times time step.</param>
        /// <param name="Edt">Exponential of minus adt.</param>
        /// <returns>Auxiliar function.</returns>
        protected double B(double adt, double Edt)
        {
            // B = (1 - exp(-adt)) / adt tends to 1 as adt goes to 0. Below 1e-4 it returns 1,
            // which avoids 0/0 when a = 0. The relative error is about adt/2, or 5e-5 at the
            // cut-off.
            if (Math.Abs(adt) < eps)
                return 1.0;
            else
                return (1.0 - Edt) / adt;
        }
    }

    /// <summary>
    /// Milstein discretization of a square-root process.
    /// </summary>
    public class SquareRootMilstein : SquareRootProcess
    {
        /// <summary>
        /// Return the value of the square root process at the next time step, given the value
        /// of this process at the previous one (xs) and the time difference dt.
        /// </summary>
        /// <param name="xs">Xs square-root process at time s.</param>
        /// <param name="dt">Time step (t - s).</param>
        /// <param name="dW">Normal random number.</param>
        /// <returns>Xt(s) at time t.</returns>
        public override double DiscretizeStep(double xs, double dt, double dW)
        {
            double adt = a * dt;
            double Edt = Math.Exp(-adt);
            double Bdt = B(adt, Edt);
            // Regularization in the case of a (Feller) diverging
            double xsEdt = xs * Edt;
            // Only the square-root argument is floored. The drift still uses xs * Edt even when
            // that is negative.
            double max_xsEdt = Math.Max(xsEdt, 0.0);
            // This is (sigma/2)^2 (dW^2 - dt); it has zero mean, since dW has variance dt.
            double milsteinCorrection = Math.Pow(0.5 * sigma, 2.0) * (Math.Pow(dW, 2.0) - dt);
            // Euler term + Milstein correction
            return xsEdt + Bdt * (aTheta * dt + milsteinCorrection) + sigma * Math.Sqrt(Bdt * max_xsEdt) * dW;
        }
    }

    /// <summary>
    /// Euler discretization.
    /// </summary>
    public class SquareRootEuler : SquareRootProcess
    {
        /// <summary>
        /// Euler discretization for a CIR.
        /// </summary>
        /// <param name="xs">Value of model at previous time step.</param>
        /// <param name="dt">Time step.</param>
        /// <param name="dW">Normal random number.</param>
        /// <returns>Value of CIR process at next time step.</returns>
        public override double DiscretizeStep(double xs, double dt, double dW)
        {
            double adt = a * dt;
            double Edt = Math.Exp(-adt);
            double Bdt = B(adt, Edt);
            // Regularization in the case of a (Feller) diverging
            double xsEdt = xs * Edt;
            // The floor stops a negative state from giving NaN in the square root.
            double max_xsEdt = Math.Max(xsEdt, 0.0);
            // Euler term
            return xsEdt + aTheta * Bdt * dt + sigma * Math.Sqrt(Bdt * max_xsEdt) * dW;
        }
    }
}
