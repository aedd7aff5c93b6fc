using System;
using TalriTia.Maths;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Functions;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
    // Defines the LIBOR discretization process for the LIBOR market model
    public class BGMProcess
    {
        /// <summary>
        /// Evolves the forward LIBORs of an index schedule along a time grid, one curve per grid
        /// time. The constructor takes the t=0 forwards from the projection curve, and
        /// SetDiscretizationGrid must run before any path is built.
        /// </summary>
        private DayCounter   modelDayCount = new ModelDayCounter();
        // Loop on all LIBORs
        public BGMProcess(Date valDate, IndexSchedule indexSchedule, TalriTia.Market.YieldCurve projCurve, double[][] calibSigma_, double[][] corr)
        {
            Date[] fix = indexSchedule.Fixing;
            Date[] start = indexSchedule.AccrualStart;
            Date[] end = indexSchedule.AccrualEnd;
            this.accruals = indexSchedule.Accrual;
            this.nLibors = fix.Length;
            this.tFixings = new double[nLibors];
            this.fwds = new double[nLibors];
            this.logFwds = new double[nLibors];
            this.allForwards = new BGMForward[nLibors];
            for (int i = 0; i < this.nLibors; i++)
            {
                this.tFixings[i] = modelDayCount.YearFraction(valDate, fix[i]);
                // Simple forward implied by the projection curve. For example, P(start)=0.99,
                // P(end)=0.98 and accrual 0.5 give (0.99/0.98 - 1)/0.5 ≈ 0.020408.
                this.fwds[i] = (projCurve.P(start[i]) / projCurve.P(end[i]) - 1.0) / accruals[i];
                // The log-Euler scheme starts from these logs, so every initial forward must be
                // strictly positive. Math.Log gives -Infinity at zero and NaN below it.
                this.logFwds[i] = System.Math.Log(this.fwds[i]);
                this.allForwards[i] = new BGMForward(valDate, fix[i], start[i], end[i], this.accruals[i]);
            }
            // Creation of correlation matrix
            this.rho = NestedArrayExtension.Copy(corr);
            this.calibSigma = NestedArrayExtension.Copy(calibSigma_);
            // Final bond maturity, the accrual end of the last forward; Numeraire discounts to
            // this time.
            this.tMax = allForwards.Back().AccEndTime();
        }

        // Create the discretization grids
        public void SetDiscretizationGrid(double[] tGrid_)
        {
            this.tGrid = tGrid_.Copy();
            this.nGrid = tGrid.Length;
            // Precomputed once per grid. The path loop relies on firstAlives having one entry per
            // grid time.
            this.firstAlives = IndexFirstRateAlive(this.tGrid, this.tFixings);
            // local volatility
            this.sigma = new double[nLibors][].SetSize(nGrid - 1);
            // drift correction
            this.sigmaIto = new double[nLibors][].SetSize(nGrid - 1);
            // gamma sigma h / (1+gamma L)
            this.sigmaDrift = new double[nLibors][].SetSize(nGrid - 1);
            // sigma * dsqrt(t)
            this.sigmaDiff = new double[nLibors][].SetSize(nGrid - 1);
            // Update LIBOR volatilities (no need for log)
            for (int par = 0; par < nGrid - 1; par++)
            {
                double dt = this.tGrid[par + 1] - this.tGrid[par];
                // Picks the volatility column of the fixing period that contains the grid time, so
                // calibSigma[j] is piecewise constant between fixings.
                int parIdx = tFixings.UpperBound(this.tGrid[par], eps) - 1;
                for (int j = 0; j < nLibors; j++)
                {
                    double sig = this.calibSigma[j][parIdx];
                    double total = sig * System.Math.Sqrt(dt);
                    // sigma
                    this.sigma[j][par] = sig;
                    // sigma squared / 2
                    this.sigmaIto[j][par] = 0.5 * total * total;
                    // sigma t
                    this.sigmaDrift[j][par] = sig * dt * this.accruals[j];
                    // sigma * dsqrt(t)
                    this.sigmaDiff[j][par] = total;
                }
            }
            // Allocate memory for all curves
            this.bgmCurves = new BGMYieldCurve[this.nGrid];
            // One curve per grid time including t=0. The same curve objects are reused for every
            // path and reset at the start of each path.
            for (int idxTime = 0; idxTime < this.nGrid; idxTime++)
            {
                this.bgmCurves[idxTime] = new BGMForwardCurve();
                this.bgmCurves[idxTime].Set(this.tGrid[idxTime], this.allForwards);
            }
        }
        public BGMYieldCurve[] ModelledCurves()
        {
            return this.bgmCurves;
        }

        public double TMax()
        {
            return this.tMax;
        }

        /// <summary>
        /// On a grid time this returns that curve's discount factor to tMax. Between grid times it
        /// linearly interpolates the zero rate to tMax; for example, 0.02 at t=1 and 0.03 at t=2
        /// give 0.025 at t=1.5. t must not exceed the last grid time, since idx+1 is read.
        /// </summary>
        public double Numeraire(double t)
        {
            double num;
            int idx = tGrid.UpperBound(t, eps) - 1;
            // An exact grid hit is handled first, which also avoids reading idx+1 at the last grid
            // point.
            if (tGrid[idx].EqualTo(t, eps))
            {
                num = this.bgmCurves[idx].DiscountFactor(tMax);
            }
            else
            {
                double r1 = this.bgmCurves[idx].ZeroRate(this.tMax);
                double r2 = this.bgmCurves[idx + 1].ZeroRate(this.tMax);
                double t1 = tGrid[idx];
                double t2 = tGrid[idx + 1];
                double r = r1 + (r2 - r1) / (t2 - t1) * (t - t1);
                num = System.Math.Exp(-r * (this.tMax - t));
            }
            return num;
        }

        // Build the MC path using Monte Carlo simulation
        // Implementation of Glasserman
        // Issue a specific volatility process
        public void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm)
        {
            // To be able to manipulate logarithms
            double[] lx0 = this.logFwds.Copy();
            double[] fwd0 = this.fwds.Copy();
            // Dynamic stochastic volatility (mean level = 1.0)
            double stovol = 1.0;
            // Quadvol is set on after a first negative forward is observed
            int quadVol = 0;
            // Forward rate sensitivity
            double[] dx = new double[nLibors];
            // Variables to keep track of the time state
            double timeOld = 0;

            // The curves keep state from the previous path, so they are reset before any rate is
            // written.
            for (int idxTime = 0; idxTime < this.nGrid; idxTime++)
            {
                // reset the memory of the curve
                bgmCurves[idxTime].Reset();
            }

            // The first curve holds the initial forwards
            bgmCurves[0].SetForwardRates(fwd0, this.firstAlives[0]);

            // Build brownian motions
            bm.BuildPath(uniform);

            // Loop on time
            for (int idxTime = 1; idxTime < this.nGrid; idxTime++)
            {
                // New time T_j
                double timeNew = tGrid[idxTime];
                // Time increment
                double delta = timeNew - timeOld;
                // Square Root of time
                double sqrtdelta = System.Math.Sqrt(delta);
                // Rates below firstAlive have already fixed; they are neither evolved nor handed
                // to the curve as alive.
                int firstAlive = this.firstAlives[idxTime];
                int idxVol = idxTime - 1;

                // Recover the forwards from the log forwards
                if (this.betaIsOne)
                {
                    for (int j = 0; j < nLibors; j++)
                    {
                        fwd0[j] = System.Math.Exp(lx0[j]);
                    }
                }
                // All drift factors are computed from start-of-step forwards before any rate
                // moves, so the order of the rate loop below does not affect the drifts. With the
                // fields as initialised (isSABR true), stovol stays 1.
                for (int i = firstAlive + 1; i < nLibors; i++)
                {
                    double absForward = System.Math.Abs(fwd0[i]);
                    // Abs keeps Pow defined for negative forwards when beta is fractional.
                    double tmpD = System.Math.Pow(absForward, beta) / (1.0 + absForward * this.accruals[i]);
                    if (isSABR)
                    {
                        dx[i] = stovol * this.sigmaDrift[i][idxVol] * tmpD;
                    }
                    else
                    {

                        dx[i] = System.Math.Sqrt(System.Math.Max(stovol, 0.0)) * this.sigmaDrift[i][idxVol] * tmpD;
                    }
                }

                // Loop on rates
                for (int i = firstAlive; i < nLibors; i++)
                {
                    // Loading internal diffusion
                    double dw = bm.GetIncrement(idxTime - 1, i) / sqrtdelta;
                    // Ito, multiplied by stovol a priori
                    double Ito = this.sigma[i][idxVol];
                    double diffusion = this.sigmaDiff[i][idxVol];
                    if (betaIsOne)
                    {
                        // drift term
                        double drift = 0.0;
                        // The drift of rate i sums only over later rates j > i, consistent with
                        // discounting to the final maturity tMax.
                        for (int j = i + 1; j < nLibors; j++)
                        {
                            drift += dx[j] * this.rho[j][i];
                        }
                        // Change in log forward
                        double drift_term = -System.Math.Pow(stovol, 2.0) * this.sigmaIto[i][idxVol];
                        double diffusion_term = stovol * diffusion * dw;
                        // Updating the log forward
                        lx0[i] += -stovol * drift * Ito + drift_term + diffusion_term;
                    }
                    else
                    {
                        if (fwd0[i] < 0.0)
                        {
                            quadVol = 1;
                        }

                        double absForward = System.Math.Abs(fwd0[i]);
                        double poww = System.Math.Pow(absForward, beta);
                        // two cases
                        // stovol = random? no
                        double drift_diffusion = 0.0;
                        if (isSABR)
                        {
                            // drift term (correction)
                            for (int j = i + 1; j < nLibors; j++)
                            {
                                // gamma_i l_i sigma_d **beta * sigma h/(1+gamma l_j) * rho dt
                                drift_diffusion += (dx[j] * this.rho[j][i] * Ito * poww * stovol) + (stovol * diffusion * poww * dw);
                            }
                            if (isMilstein)
                            {
                                for (int j = i + 1; j < nLibors; j++)
                                {
                                    drift_diffusion += 0.5 * stovol * stovol * diffusion * diffusion * beta *
                                        System.Math.Pow(absForward, 2.0 * beta - 1.0) * (dw * dw - 1.0);
                                }
                            }
                        }
                        else // stovol = random? yes
                        {
                            double SRstovol = System.Math.Sqrt(System.Math.Max(stovol, 0.0));

                            for (int j = i + 1; j < nLibors; j++)
                            {
                                // gamma_i l_i sigma_d **beta * sigma h/(1+gamma l_j) * rho dt
                                drift_diffusion += (dx[j] * this.rho[j][i] * Ito * poww * SRstovol) +
                                    (SRstovol * diffusion * poww * dw);
                            }
                            if (isMilstein)
                            {
                                for (int j = i + 1; j < nLibors; j++)
                                {
                                    drift_diffusion += 0.5 * SRstovol * SRstovol * diffusion * diffusion * beta *
                                        System.Math.Pow(absForward, 2.0 * beta - 1.0) * (dw * dw - 1.0);
                                }
                            }
                        }

                        // updating the forward
                        fwd0[i] += -drift_diffusion;
                    }
                }
                // Recover the forwards from the log forwards
                if (this.betaIsOne)
                {
                    // The curve is built from forwards, so they are refreshed from the updated
                    // logs before the curve is stored.
                    for (int j = 0; j < nLibors; j++)
                    {
                        fwd0[j] = System.Math.Exp(lx0[j]);
                    }
                }
                // Update the curve at the current time
                bgmCurves[idxTime].SetForwardRates(fwd0, firstAlive);
                if (isSABR)
                {
                    stovol += 0;
                }
                else
                {
                    // Negative stovol is floored at zero inside the drift and diffusion, but the
                    // state itself is not floored.
                    double stovolPlus = System.Math.Max(stovol, 0.0);
                    stovol += this.kappa * (this.theta - stovolPlus) * delta +
                        this.volvoldiff * System.Math.Sqrt(stovolPlus) * gV[idxTime - 1];
                }
                timeOld = timeNew;
            }

        }

        // Index of the first rate still alive at each simulation time
        private int[] IndexFirstRateAlive(double[] mcTimes, double[] fixingTimes)
        {
            int[] firstAlive = new int[mcTimes.Length];
            for (int i = 0; i < mcTimes.Length; i++)
            {
                double time = mcTimes[i];
                // A grid time equal to a fixing (within eps) still counts that rate as alive; a
                // grid time before the first fixing throws.
                int idx = fixingTimes.UpperBound(time, eps);
                if (idx <= 0)
                {
                    throw new Exception("Inconsistent time in BGM time grid(1)");
                }
                if (time.EqualTo(fixingTimes[idx - 1], eps))
                {
                    firstAlive[i] = idx - 1;
                }
                else if (time < fixingTimes[idx] + eps)
                {
                    firstAlive[i] = idx;
                }
                else
                {
                    throw new Exception("Inconsistent time in BGM time grid(2)");
                }
            }
            return firstAlive;
        }

        // Inputs (see class member for outputs)
        private int nGrid; // Number of grid points
        private int nLibors;
        // Indexes of first alive rate at each time
        private int[] firstAlives;
        private double tMax; // Final bond maturity

        private double[] tGrid; // time discretization
        private double[] tFixings; // time discretization
        /// <summary>
        /// Initial simple forward rates implied by the projection curve.
        /// </summary>
        private double[] fwds; // t=0.0 dsicount factors
        private double[] logFwds; // log of t=0.0 df;
        private double[] accruals; // accrual factors 
        private double[][] calibSigma;
        private double[][] sigma;
        // Drift for log-Euler scheme/arbitrage-free
        private double[][] sigmaIto;
        // Drift for Euler ...
        private double[][] sigmaDrift;
        private double[][] sigmaDiff;
        // instantaneous correlation of Libors
        private double[][] rho;
        /// <summary>
        /// Tolerance in years for time comparisons; 1e-8 years is about 0.3 seconds.
        /// </summary>
        private const double eps = 1.0e-8;
        // All forwards from which libors are built
        private BGMForward[] allForwards;
        // Curves at the fixed grid times (those directly used to price)
        private BGMYieldCurve[] bgmCurves;
        // Ito Taylor scheme
        private Boolean isMilstein;
        private Boolean betaIsOne = true;
        private Boolean isSABR = true;
        private double beta = 1.0;
        private double volvoldiff;
        private double kappa;
        private double theta;
        private double[] gV;
    }

}
