using System;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Functions;

namespace TalriTia.Processes
{
    /// <summary>
    /// Abstract class for jump processes.
    /// </summary>
    public abstract class JumpProcess
    {
        /// <summary>
        /// Null until SetDiscretizationGrid is called, so that call must come before Evolve.
        /// </summary>
        protected PseudoRandomSequence pRng;
        #region Functions

        /// <summary>
        /// Abstract function to evolve the process.
        /// </summary>
        /// <param name="spot">Underlying.</param>
        /// <param name="jump">Jump part.</param>
        /// <param name="dt">Time step.</param>
        public abstract void Evolve(ref double spot, ref double jump, double dt);

        public virtual void SetDiscretizationGrid(double[] tGrid_)
        {
            // Fixed arguments make each call restart the same draw sequence.
            pRng = new MersenneTwister(1, 1, 10000);
        }

        #endregion
    }

    /// <summary>
    /// Lognormal jump process.
    /// </summary>
    public class LogNormalJumpProcess : JumpProcess
    {
        private double lambda, j0, jVol, jAmp;

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lambda_">Jump intensity.</param>
        /// <param name="j0_">Mean of log-jumps.</param>
        /// <param name="jVol_">Volatility of log-jumps.</param>
        public LogNormalJumpProcess(double lambda_, double j0_, double jVol_)
        {
            lambda = lambda_;
            j0 = j0_;
            jVol = jVol_;
            Cache();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p">Array of parameters of the process: [lambda, j0, jVol].</param>
        public LogNormalJumpProcess(double[] p)
        {
            lambda = p[0];
            j0 = p[1];
            jVol = p[2];
            Cache();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Evolve through one time-step.
        /// </summary>
        /// <param name="spot">Underlying.</param>
        /// <param name="jump">Jump part.</param>
        /// <param name="dt">Time step.</param>
        public override void Evolve(ref double spot, ref double jump, double dt)
        {
            double ell = lambda * dt;
            // The compensator -lambda dt jAmp makes E[exp(meanCorrection + top)] = 1.
            double meanCorrection = -ell * jAmp;
            PoissonDistribution poisson = new PoissonDistribution(ell);
            // One uniform is drawn for the jump count, then one per jump, in that order.
            int jumpers = poisson.CumulativeInverse(pRng.NextReal());
            double top = 0;
            for (int i = 0; i < jumpers; i++)
                top += j0 + jVol * NormalFunction.CumulativeInverse(pRng.NextReal());
            // The spot gets the compensated jump, while jump accumulates only the raw log-jump
            // sum.
            spot = spot * Math.Exp(meanCorrection + top);
            jump = jump + top;
        }

        /// <summary>
        /// Cache.
        /// </summary>
        private void Cache()
        {
            // jAmp is E[exp(J)] - 1 for J ~ N(j0, jVol^2). For example, j0 = 0 and jVol = 0.2 give
            // exp(0.02) - 1 ≈ 0.0202.
            jAmp = Math.Exp(j0 + 0.5 * Math.Pow(jVol, 2.0)) - 1.0;
        }

        #endregion
    }
}
