/*
 * Simulates one Monte Carlo path of a reduced FX spot that starts at 1, together with a domestic
 * and a foreign short-rate state and three CIR-type variances: one for the spot and one behind
 * each rate. The constructor reads and rescales parameters from the hybrid model and its two rate
 * models. SetDiscretizationGrid sizes the per-time buffers and must run before
 * BuildMonteCarloPath, which fills them for one path that StateVariables then reads back. Each
 * time step moves the variances first, then the rate states from start-of-step variances, and last
 * the spot, whose log drift is the trapezoid integral of domestic minus foreign rate state.
 */
using System;
using System.Linq;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Distributions;
using TalriTia.Valuation;
using TalriTia.Maths.Functions;

namespace TalriTia.Processes
{
    /// <summary>
    /// Path results are kept in six grids indexed like tGrid. Each step consumes six independent
    /// Brownian increments, from which the correlated drivers are built.
    /// </summary>
    public class HybridHestonSRProcess
    {
        private HestonIR domModel;
        private HestonIR forModel;
        private HestonSpotDiscretization spotDisc;
        private HestonVolDiscretization volDisc;
        private int nGrid;
        private double[] tGrid;
        private double[] XGrid;
        private double[] xdGrid;
        private double[] xfGrid;
        private double[] nuGrid;
        private double[] nudGrid;
        private double[] nufGrid;
        /// <summary>
        /// Reused output buffer: every StateVariables call overwrites it, so a caller that keeps
        /// values across calls has to copy them.
        /// </summary>
        private double[] stateVariables;
        // Parameters
        private double lambdaf;
        private double etaf;
        private double theta1;
        private double kappa1;
        private double gamma1;
        private double rho1;
        private double nu1;
        private double c1;
        private double lambdad;
        private double etad2;
        private double theta2;
        private double kappa2;
        private double gamma2;
        private double rho2;
        private double nu2;
        private double sigma3;
        private double theta3;
        private double kappa3;
        private double gamma3;
        private double rho3;
        private double sigma1;
        private double sigma2;
        private double etad1;
        private double nu3;
        private double g1sq;
        private double g2sq;
        private double g3sq;
        private double sqrtrho1;
        private double sqrtrho2;
        private double sqrtrho3;
        private double etad1sq;
        private double etad2sq;
        private double etafsq;
        private double s1sq;
        private double s2sq;
        /// <summary>
        /// When a flag is false, the matching variance and rate state keep their start values and
        /// drop out of the spot drift and log increment.
        /// </summary>
        private Boolean domSto = true;
        private Boolean forSto = true;
        private double s3sq;

        public HybridHestonSRProcess(HybridHeston model)
        {
            spotDisc = SpotDiscretization(model.DiscretizationScheme);
            volDisc = VolDiscretization(model.VolatilityDiscretization);
            domModel = model.DomesticModel();
            double[] xd = domModel.UserParameters.Parameters.Select(x => x.Value).ToArray();
            // Rate parameters arrive as percentages for lambda, eta and rho and are divided by
            // 100, while theta, kappa and gamma are used as given; the domestic variance starts at
            // 1.
            this.lambdad = xd[0] / 100.0;
            this.etad2 = xd[1] / 100.0;
            this.theta2 = xd[2];
            this.kappa2 = xd[3];
            this.gamma2 = xd[4];
            this.rho2 = xd[5] / 100.0;
            this.nu2 = 1.0;
            forModel = model.ForeignModel();
            double[] xf = forModel.UserParameters.Parameters.Select(x => x.Value).ToArray();
            // The foreign rate model uses the same parameter order as the domestic one.
            this.lambdaf = xf[0] / 100.0;
            this.etaf = xf[1] / 100.0;
            this.theta1 = xf[2];
            this.kappa1 = xf[3];
            this.gamma1 = xf[4];
            this.rho1 = xf[5] / 100.0;
            this.nu1 = 1.0;
            double[] x = model.UserParameters.Parameters.Select(x_ => x_.Value).ToArray();
            this.nu3 = 1.0;
            // Spot parameters: sigma3 loads the spot variance, sigma1 and sigma2 load the foreign
            // and domestic rate variances into the spot, and etad1 loads the foreign variance into
            // the domestic rate state.
            this.sigma3 = x[0] / 100.0;
            this.theta3 = x[1];
            this.kappa3 = x[2];
            this.gamma3 = x[3];
            this.rho3 = x[4] / 100.0;
            this.sigma1 = x[5] / 100;
            this.sigma2 = x[6] / 100;
            this.etad1 = x[7] / 100;
            this.g1sq = System.Math.Pow(this.gamma1, 2.0);
            this.g2sq = System.Math.Pow(this.gamma2, 2.0);
            this.g3sq = System.Math.Pow(this.gamma3, 2.0);
            // sqrt(1 - rho^2) mixes in the independent part of each correlated driver; for example
            // rho = 0.6 gives 0.8. Any |rho| above 1 makes it NaN.
            this.sqrtrho1 = System.Math.Sqrt(1.0 - System.Math.Pow(rho1, 2.0));
            this.sqrtrho2 = System.Math.Sqrt(1.0 - System.Math.Pow(rho2, 2.0));
            this.sqrtrho3 = System.Math.Sqrt(1.0 - System.Math.Pow(rho3, 2.0));
            // The foreign variance reverts with c1, which is kappa1 shifted by rho1*gamma1*sigma1,
            // and not with kappa1 itself.
            this.c1 = kappa1 + rho1 * gamma1 * sigma1;
            this.etad1sq = System.Math.Pow(this.etad1, 2.0);
            this.etad2sq = System.Math.Pow(this.etad2, 2.0);
            this.etafsq = System.Math.Pow(this.etaf, 2.0);
            this.s1sq = System.Math.Pow(sigma1, 2.0);
            this.s2sq = System.Math.Pow(sigma2, 2.0);
            this.s3sq = System.Math.Pow(sigma3, 2.0);
        }

        public void SetDiscretizationGrid(double[] tGrid_)
        {
            // Only allocates storage; the first slot of each grid holds the start values of a
            // path.
            this.nGrid = tGrid_.Length;
            this.tGrid = tGrid_.Copy();
            this.XGrid = new double[nGrid];
            this.xdGrid = new double[nGrid];
            this.xfGrid = new double[nGrid];
            this.nuGrid = new double[nGrid];
            this.nudGrid = new double[nGrid];
            this.nufGrid = new double[nGrid];
            this.stateVariables = new double[6];
        }

        public void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm, HybridHeston model)
        {
            // Start state: spot 1, rate states 0, variances 1. The rescaled variables xnu equal nu
            // at time 0 because exp(kappa*0) = 1.
            double st0 = 1.0;
            double nu = this.nu3;
            double xnu = this.nu3;
            double xd0 = 0.0;
            double yd0 = 0.0;
            double nud = this.nu2;
            double xnud = this.nu2;
            double intNud = 0.0;
            double driftD = 0.0;
            double xf0 = 0.0;
            double yf0 = 0.0;
            double nuf = this.nu1;
            double xnuf = this.nu1;
            double intNufD = 0.0;
            double intNuf = 0.0;
            double driftF = 0.0;
            double Wd1, Wd2, Wd3, Wf1, Wf2, Wf3;
            this.XGrid[0] = st0;
            this.xdGrid[0] = xd0;
            this.xfGrid[0] = xf0;
            this.nuGrid[0] = nu;
            this.nudGrid[0] = nud;
            this.nufGrid[0] = nuf;
            double oldTime = 0.0;

            bm.BuildPath(uniform);
            
            // The first step measures dt from 0, not from tGrid[0].
            for (int j = 1; j < this.nGrid; j++)
            {
                // Loading the observed time
                double time = this.tGrid[j];
                // time increment
                double dt = time - oldTime;
                // sqrt time increment
                double sqrtdt = System.Math.Sqrt(dt);

                // Increments 0, 2 and 4 drive the spot directly. Each variance driver mixes one of
                // them with its own independent increment (1, 3 or 5). With rho3 = 0.6, Wf3 =
                // 0.6*Wd1 + 0.8*Z, so it has correlation 0.6 with Wd1.
                Wd1 = bm.GetIncrement(j - 1, 0);
                Wf3 = this.rho3 * Wd1 + this.sqrtrho3 * bm.GetIncrement(j - 1, 1);
                Wd2 = bm.GetIncrement(j - 1, 2);
                Wf2 = this.rho2 * Wd2 + this.sqrtrho2 * bm.GetIncrement(j - 1, 3);
                Wd3 = bm.GetIncrement(j - 1, 4);
                Wf1 = this.rho1 * Wd3 + this.sqrtrho1 * bm.GetIncrement(j - 1, 5);
                // Values at the start of the step
                double nuOld = nu;
                double xdOld = xd0;
                double nudOld = nud;
                double intNudOld = intNud;
                double xfOld = xf0;
                double nufOld = nuf;
                double intNufDOld = intNufD;
                double intNufOld = intNuf;
                // Foreign variance
                if (forSto)
                {
                    // Dividing the increment by sqrtdt turns it into the standard normal that
                    // DiscCIR expects. intNuf then adds the step's integral of exp(2*lambdaf*s)
                    // times the foreign variance.
                    DiscCIR(dt, oldTime, time, sqrtdt, Wf1 / sqrtdt, this.c1, this.theta1, this.gamma1, this.g1sq, ref nuf, ref xnuf);
                    intNuf += IntExpNu(nufOld, nuf, oldTime, time, this.lambdaf);
                }
                // Domestic variance
                if (domSto)
                {
                    // intNud integrates the domestic variance with weight exp(2*lambdad*s).
                    DiscCIR(dt, oldTime, time, sqrtdt, Wf2 / sqrtdt, this.kappa2, this.theta2, this.gamma2, this.g2sq, ref nud, ref xnud);
                    intNud += IntExpNu(nudOld, nud, oldTime, time, this.lambdad);
                    if (forSto)
                    {
                        // The foreign variance is also integrated with the domestic lambda,
                        // because it feeds the domestic rate through etad1.
                        intNufD += IntExpNu(nufOld, nuf, oldTime, time, this.lambdad);
                    }
                }
                // Spot variance
                DiscCIR(dt, oldTime, time, sqrtdt, Wf3 / sqrtdt, this.kappa3, this.theta3, this.gamma3, this.g3sq, ref nu, ref xnu);
                // Foreign short rate state
                if (forSto)
                {
                    // The variance integral used here is the one reached at the start of the step,
                    // so it lags one step. yf accumulates exp(-lambda*t)*variance*dt plus
                    // exp(lambda*t)*eta times a shock that includes a -sigma1*nufOld*dt term; xf
                    // is yf discounted by exp(-lambda*time).
                    double varF = this.etafsq * intNufOld;
                    double dwf = System.Math.Sqrt(System.Math.Max(nufOld, 0.0)) * Wd3 / sqrtdt;
                    yf0 += System.Math.Exp(-lambdaf * oldTime) * varF * dt + System.Math.Exp(lambdaf * oldTime) * this.etaf * (-sigma1 * nufOld * dt + dwf * sqrtdt);
                    xf0 = System.Math.Exp(-lambdaf * time) * yf0;
                    // Trapezoid integral of the rate state over the step, later used in the spot
                    // drift.
                    driftF = 0.5 * (xfOld + xf0) * dt;
                }
                // Domestic short rate state
                if (domSto)
                {
                    // The domestic shock has a part from its own variance and, when the foreign
                    // side is stochastic, a second part from the foreign variance with loading
                    // etad1 on driver Wd3.
                    double varD = this.etad2sq * intNudOld;
                    double dwd = this.etad2 * System.Math.Sqrt(System.Math.Max(nudOld, 0.0)) * Wd2 / sqrtdt;
                    if (forSto)
                    {
                        varD += this.etad1sq * intNufDOld;
                        dwd += this.etad1 * System.Math.Sqrt(System.Math.Max(nufOld, 0.0)) * Wd3 / sqrtdt;
                    }
                    yd0 += System.Math.Exp(-lambdad * oldTime) * varD * dt + System.Math.Exp(lambdad * oldTime) * dwd * sqrtdt;
                    xd0 = System.Math.Exp(-lambdad * time) * yd0;
                    driftD = 0.5 * (xdOld + xd0) * dt;
                }
                // Discretization of the spot
                switch (spotDisc)
                {
                    // Log-Euler step: each variance enters at its start-of-step value, floored at
                    // 0, with an Ito correction of half its variance. The spot grows by exp(driftD
                    // - driftF + log increment).
                    case HestonSpotDiscretization.Euler:
                        double nut = nuOld;
                        double itoT = 0.5 * s3sq * System.Math.Max(nut, 0.0) * dt;
                        double sqrtnut = System.Math.Sqrt(System.Math.Max(nut, 0.0));
                        double logIncrement = -itoT + sigma3 * sqrtnut * Wd1;
                        if (domSto)
                        {
                            double nudt = nudOld;
                            double itoD = 0.5 * s2sq * System.Math.Max(nudt, 0.0) * dt;
                            double sqrtnudt = System.Math.Sqrt(System.Math.Max(nudt, 0.0));
                            logIncrement += -itoD + sigma2 * sqrtnudt * Wd2;
                        }
                        if (forSto)
                        {
                            double nuft = nufOld;
                            double itoF = 0.5 * s1sq * System.Math.Max(nuft, 0.0) * dt;
                            double sqrtnuft = System.Math.Sqrt(System.Math.Max(nuft, 0.0));
                            logIncrement += -itoF + sigma1 * sqrtnuft * Wd3;
                        }
                        st0 *= System.Math.Exp(driftD - driftF + logIncrement);
                        break;
                    // Uses the average of the old and new spot variance for the Ito term and
                    // splits the shock into parts correlated and uncorrelated with Wf3. With
                    // either rate stochastic, the step throws after computing st0.
                    case HestonSpotDiscretization.Andersen:
                        double itoA = 0.25 * (nu + nuOld) * s3sq * dt;
                        double corrTerm = rho3 * System.Math.Sqrt(nuOld) * Wf3 * sigma3;
                        double indepTerm = 0.5 * (System.Math.Sqrt(nu) + System.Math.Sqrt(nuOld)) * (Wd1 - rho3 * Wf3) * sigma3;
                        double milsteinTerm = 0.25 * rho3 * gamma3 * (Wf3 * Wf3 - dt) * s3sq;
                        st0 *= System.Math.Exp(-itoA + corrTerm + indepTerm + milsteinTerm);
                        if (domSto || forSto)
                        {
                            throw new Exception("Discretization not implemented yet");
                        }
                        break;
                }
                // Stores the end-of-step state at index j for StateVariables.
                this.XGrid[j] = st0;
                this.xdGrid[j] = xd0;
                this.xfGrid[j] = xf0;
                this.nuGrid[j] = nu;
                this.nudGrid[j] = nud;
                this.nufGrid[j] = nuf;
                oldTime = time;
            }
        }

        /// <summary>
        /// Order: spot, domestic state, foreign state, spot variance, domestic variance, foreign
        /// variance. Returns the shared buffer.
        /// </summary>
        public double[] StateVariables(int idx)
        {
            stateVariables[0] = XGrid[idx];
            stateVariables[1] = this.xdGrid[idx];
            stateVariables[2] = this.xfGrid[idx];
            stateVariables[3] = this.nuGrid[idx];
            stateVariables[4] = this.nudGrid[idx];
            stateVariables[5] = this.nufGrid[idx];
            return stateVariables;
        }

        // Private methods

        private void DiscCIR(
            double dt,                      
            double ts,
            double te,
            double sqrtdt,              // Square root of dt
            double g,                   // Normal variate
            double kappa,
            double theta,
            double gamma,
            double gammasq,
            ref double nu,              // Output
            ref double xnu)             // Output
        {
            // Advances one CIR-type variance over [ts, te] in place from a standard normal g. Only
            // the rescaled schemes read and update xnu; an unknown scheme throws. In the
            // chi-square branch, g is mapped through the normal CDF to a uniform and inverted in a
            // non-central chi-square with d = 4*theta/gamma^2 and noncentrality k*nu, then scaled
            // by exp(-kappa*dt)/k.
            if (this.volDisc == HestonVolDiscretization.ChiSquareApproximation ||
                this.volDisc == HestonVolDiscretization.ChiSquareExact)
            {
                NonCentralChiSquareDistribution q = null;
                double k = 4.0 * kappa * System.Math.Exp(-kappa * dt) / gammasq / (1.0 - System.Math.Exp(-kappa * dt));
                double o = (System.Math.Exp(-kappa * dt) / k);
                double d = 4.0 * theta / gammasq;
                double s = k * nu;
                // The exact and approximate choices differ only in the arguments given to
                // NonCentralChiSquareDistribution.
                if (this.volDisc == HestonVolDiscretization.ChiSquareExact)
                {
                    q = new NonCentralChiSquareDistribution(d, s, false, 100, 1.0);
                }
                else
                {
                    q = new NonCentralChiSquareDistribution(d, s, true, 10, 1e-8);
                }
                nu = o * q.CumulativeInverse(NormalFunction.Cumulative(g));
                return;
            }
            if (this.volDisc == HestonVolDiscretization.Euler)
            {
                // Euler step with the drift theta - kappa*nu; taking the absolute value reflects a
                // negative result so nu stays non-negative.
                nu = System.Math.Abs(nu + (theta - kappa * nu) * dt + gamma * System.Math.Sqrt(System.Math.Abs(nu)) * g * sqrtdt);
                return;
            }
            // Works on xnu = exp(kappa*t)*nu. s is the exact integral of theta*exp(kappa*u) over
            // the step, and volFactor is the step average of gamma*exp(kappa*u/2), which turns
            // sqrt(xnu) into gamma*exp(kappa*t)*sqrt(nu).
            if (this.volDisc == HestonVolDiscretization.RescaledEuler)
            {
                double kap = kappa;
                double s = (theta / kappa) * (System.Math.Exp(kap * te) - System.Math.Exp(kap * ts));
                double volFactor = ((2.0 * gamma) / (kap * dt)) * (System.Math.Exp(0.5 * kap * te) - System.Math.Exp(0.5 * kap * ts));
                xnu = xnu + (s + volFactor * System.Math.Sqrt(System.Math.Abs(xnu)) * g * sqrtdt);
                nu = System.Math.Exp(-kap * te) * System.Math.Abs(xnu);
                return;
            }
            // Drift-implicit step: mean reversion is handled by dividing by 1 + kappa*dt, and the
            // g^2 - 1 term is the Milstein correction. Here theta1 is a local variable, so
            // q*theta1*dt equals theta*dt.
            if (this.volDisc == HestonVolDiscretization.Milstein)
            {
                double q = kappa;
                double theta1 = theta / kappa;
                double drift = q * theta1 * dt +
                        gamma * System.Math.Sqrt(System.Math.Abs(nu)) * g * sqrtdt +
                        0.25 * gammasq * dt * (System.Math.Pow(g, 2.0) - 1.0);
                nu = (nu + drift) / (1.0 + q * dt);
                return;
            }
            if (this.volDisc == HestonVolDiscretization.RescaledMilstein)
            {
                double kap = kappa;
                double s = (theta / kappa) * (System.Math.Exp(kap * te) - System.Math.Exp(kap * ts));
                double volFactor = ((2.0 * gamma) / (kap * dt)) * (System.Math.Exp(0.5 * kap * te) - System.Math.Exp(0.5 * kap * ts));
                // Step average of gamma^2*exp(kappa*u), the Milstein correction in the rescaled
                // variable.
                double milsteinFactor = (gammasq / (kap * dt)) * (System.Math.Exp(kap * te) - System.Math.Exp(kap * ts));
                double increment = s + volFactor * System.Math.Sqrt(System.Math.Abs(xnu)) * g * sqrtdt +
                    0.25 * milsteinFactor * dt * (System.Math.Pow(g, 2.0) - 1.0);
                xnu = xnu + increment;
                nu = System.Math.Exp(-kap * te) * System.Math.Abs(xnu);
                return;
            }
            throw new Exception("Discretization not implemented yet");
        }

        // B-function from Andersen
        private double B(double ts, double te, double a)
        {
            if (System.Math.Abs(a) > 0.0001)
            {
                return (System.Math.Exp(a * te) - System.Math.Exp(a * ts)) / a;
            }
            else
            {
                return (te - ts);
            }
        }
        // Integral of the Exp Nu
        private double IntExpNu(double nus, double nue, double ts, double te, double lambda)
        {
            // Integral over [ts, te] of exp(2*lambda*s) times a variance taken as linear from nus
            // to nue. For lambda = 0, nus = 0.04, nue = 0.06 and dt = 0.5, b1 = 0.5 and b2 =
            // 0.125, giving 0.02 + 0.04*0.125 = 0.025, the trapezoid value.
            double dt = te - ts;
            double z = 2.0 * lambda;
            double b1, b2;
            // Near zero, (e-1)/z tends to dt and b2 tends to dt^2/2; this branch avoids dividing
            // by a tiny z.
            if (System.Math.Abs(z) < 1.0e-5)
            {
                b1 = dt;
                b2 = 0.5 * dt * dt;
            }
            else
            {
                double e = System.Math.Exp(z * dt);
                b1 = (e - 1) / z;
                b2 = (e * dt - (e - 1) / z) / z;
            }
            return System.Math.Exp(z * ts) * (nus * b1 + (nue - nus) / dt * b2);
        }

        /// <summary>
        /// Maps the model's scheme name to the enum; matching is exact and case-sensitive, and any
        /// other name throws.
        /// </summary>
        private HestonSpotDiscretization SpotDiscretization(string type)
        {
            switch (type)
            {
                case "Euler":
                    return HestonSpotDiscretization.Euler;
                case "Andersen":
                    return HestonSpotDiscretization.Andersen;
                default:
                    throw new Exception("Unknown spot discretization scheme in Hybrid Heston");
            }
        }

        /// <summary>
        /// Accepts the six scheme names exactly as written; any other name throws.
        /// </summary>
        private HestonVolDiscretization VolDiscretization(string type)
        {
            switch (type)
            {
                case "ChiSquareExact":
                    return HestonVolDiscretization.ChiSquareExact;
                case "ChiSquareApproximation":
                    return HestonVolDiscretization.ChiSquareApproximation;
                case "Euler":
                    return HestonVolDiscretization.Euler;
                case "RescaledEuler":
                    return HestonVolDiscretization.RescaledEuler;
                case "Milstein":
                    return HestonVolDiscretization.Milstein;
                case "RescaledMilstein":
                    return HestonVolDiscretization.RescaledMilstein;
                default:
                    throw new Exception("Unknown volatility discretization scheme in Hybrid Heston");
            }
        }
    }
}
