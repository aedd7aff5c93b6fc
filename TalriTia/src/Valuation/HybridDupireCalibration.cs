using System;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths;
using TalriTia.Valuation;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Represents the calibration to pay-off prices of a hybrid Dupire
    /// </summary>

    public class HybridDupireCalibration : DupireFXCalibration
    {
        private double corr_df;
        private double corr_dS;
        private double corr_fS;
        private int    nMC;
        private ShortRate1FModel domModel;
        private ShortRate1FModel forModel;

    /// <summary>
    /// Copies the three correlations and both short-rate models from the hybrid model, so later
    /// changes to the model do not reach this calibration; nMC comes from the configuration.
    /// </summary>
    public HybridDupireCalibration(HybridDupire model, TalriTia.Market.VolatilitySurface  baseSurface_, DupireFXCalibrationConfiguration config_) : base(baseSurface_, config_)
        {
            corr_df = model.DomForCorrelation;
            corr_dS = model.DomFXCorrelation;
            corr_fS = model.ForFXCorrelation;
            domModel = model.DomesticModel();
            forModel = model.ForeignModel();
            nMC = config_.NumberSimulations;
            stochasticRates = true; // always on for hybrid models
    }

    // Monte Carlo for the calculation of the (FX) Dupire surface
    protected override void CalculateMatrix(double[] tGrid, double[][] strikes, ref double[][] lvMatrix)
        {
            // With both flags true, nUniforms ends at 3: one uniform for the FX driver and one per
            // stochastic short rate. The Sobol dimension must cover the DrawUniform indices 0, 1
            // and 2 used below.
            bool domesticStochastic = true;
            bool foreignStochastic = true;
            int nUniforms = 1;
            if (domesticStochastic)
                nUniforms++;
            if (foreignStochastic)
                nUniforms++;
            int nMaturities = tGrid.Length;
            int nStrikes = strikes[0].Length;

            // sets the time grid of the short rate models
            domModel.SetTimeGrid(tGrid, true);
            // Both rate models use the calibration grid, so the step index iT passed to Increment
            // refers to the interval from tGrid[iT-1] to tGrid[iT].
            forModel.SetTimeGrid(tGrid, true);

            // first slice calculated with non-MC procedure
            for ( int iK = 0 ; iK < nStrikes; iK++)
                lvMatrix[0][iK] = DupireFormula(0.0, tGrid[1], strikes[0][iK], baseSurface, 0.0);

            // Individual Correlation Factors
            double F11, F12, F21, F22, F23;
            // The loadings give dWS = sqrt(dt)*xx1, dWf = sqrt(dt)*(F11*xx1 + F12*xx2) and dWf1 =
            // sqrt(dt)*(F21*xx1 + F22*xx2 + F23*xx3). Their pairwise correlations are corr_dS,
            // corr_fS and corr_df.
            CorrelationFactors(out F11, out F12, out F21, out F22, out F23,
                                     corr_df, corr_dS, corr_fS, domesticStochastic, foreignStochastic);

            // Monte Carlo simulation
            double[] sums   = new double[nMC].Set(0.0);   // domestic short rate per path
            double[] sumsd  = new double[nMC].Set(0.0);   // cumulated domestic increments per path
            double[] ifxn   = new double[nMC].Set(0.0);   // foreign short rate per path
            double[] ifxdf  = new double[nMC].Set(1.0);   // exchange rate per path
            double intikd   = 0.0;
            double intivar  = 0.0;
            double ifxdfp   = 0.0;
            double intid       = 0.0;

            double dt;
            double drs = 0.0, dfsd = 0.0, ikfas = 0.0;
            double logrs1;
            double dWS, dWf, dWf1;
            bool inTheMoney, useExp = false;

            // Sobol sequence
            SobolInline quasi = new SobolInline(nUniforms, nMaturities - 2, "JoeKuoD5", useExp);
            quasi.SetWarmUp(16);

            // Monte Carlo Simulation Engine

            // Move forward in time grid
            for ( int iT = 1; iT < nMaturities -1; iT++ )
            {
                // Sobol path index (time index, starting at 0)
                quasi.SetPathIndex(iT-1);

                // Get strikes
                double[] strikesT1 = strikes[iT-1];
                double[] strikesT2 = strikes[iT];
                double[] ikd       = new double[nStrikes].Set(0.0);

                // Get times
                double _T1 = tGrid[iT-1];
                double _T2 = tGrid[iT];

                // Time step (for Brownian motion)
                dt = _T2 - _T1;

                // Local Volatility extrapolation
                LinearInterpolation localvol = new LinearInterpolation(1.0000000000000002e-14);
                localvol.SetGrids(strikesT1, lvMatrix[iT-1]);
                localvol.SetExtrapolation("Constant");

                // Declare correlation factors that depend on the time step only
                double sqrtdt, k1, k2;
                double k6 = 0.0, k7 = 0.0, k8 = 0.0; // foreign factors

                // auxiliary variables
                sqrtdt = Math.Sqrt(dt);
                // These depend only on dt, so they are computed once per step and shared by all
                // paths.
                k1     = sqrtdt * F11;
                k2     =   sqrtdt * F12;
                if ( foreignStochastic )
                {
                    k6 = sqrtdt * F21;
                    k7 = sqrtdt * F22;
                    k8 = sqrtdt * F23;
                }

                // Simulate paths ------------------------------------------------
                for ( uint iMC = 0; iMC < nMC; iMC++)
                {

                    // Reset the path state at the first time step
                    if ( iT == 1 )
                    {
                        sums[iMC] = sumsd[iMC] = drs = 0.0;
                        ifxn[iMC] = ifxdfp = 0.0;
                        ifxdf[iMC] = 1.0;
                    }

                    // Normal draws
                    double xx1, xx2, xx3;
                    xx1 = NormalFunction.CumulativeInverse(quasi.DrawUniform(0));
                    xx2 = NormalFunction.CumulativeInverse(quasi.DrawUniform(1));
                    if (foreignStochastic)
                        xx3 = NormalFunction.CumulativeInverse(quasi.DrawUniform(2));
                    else
                        xx3 = 0.0;

                    dWS = sqrtdt * xx1;
                    // dWf has correlation F11 with dWS, and that equals corr_dS.
                    dWf = domesticStochastic ? k1*xx1 + k2*xx2 : 0.0;
                    dWf1 = foreignStochastic ? k6 * xx1 + k7 * xx2 + k8 * xx3 : 0.0;

                    // Domestic log rate simulation
                    if ( domesticStochastic )
                    {
                        // Increment takes the path's previous rate and returns the new rate in drs
                        // and the step increment in dfsd. sumsd accumulates dfsd, and intikd keeps
                        // that running total for discounting.
                        domModel.Increment(dt, dWf, sums[iMC], false, 0.0, 0.0, iT, ref drs, ref dfsd);
                        sums[iMC] = drs;
                        sumsd[iMC] = intikd = sumsd[iMC] + dfsd;
                    }
                    else
                    {
                        dfsd = 0.0;
                        drs  = 0.0;
                        intikd   = 0.0;
                        sums[iMC] = 0.0;
                        sumsd[iMC] = 0.0;
                    }

                    // exchange rate local volatility
                    double interpolatedSigma = localvol.Interpolate(ifxdf[iMC]);

                    // Foreign interest rate simulation
                    if ( foreignStochastic )
                    {
                        // Unlike the domestic call, the foreign increment is given the flag true,
                        // the FX local vol and corr_fS. This ties the foreign step to this path's
                        // FX volatility.
                        forModel.Increment(dt, dWf1, ifxn[iMC], true, interpolatedSigma, corr_fS, iT, ref ifxdfp, ref ikfas);
                        ifxn[iMC] = ifxdfp;
                    }
                    else
                    {
                        ikfas  = 0.0;
                    }

                    // X_{T+1} Total integrated drift of the exchange rate MC process (in logs)
                    logrs1 = dfsd - ikfas;
                    intivar = interpolatedSigma * interpolatedSigma * dt;
                    intid   = 0.5 * intivar;

                    // The exponential step keeps the FX level positive on every path.
                    ifxdf[iMC] = ifxdf[iMC] * Math.Exp(logrs1 - intid + interpolatedSigma * dWS);

                    // cumulated discount factor
                    double discount = Math.Exp(intikd);

                    // Calculation of the numerator of the Dupire formula -------------
                    for ( int iK = 0; iK < nStrikes; iK++ )
                    {
                        double strike = strikesT2[iK];
                        // Only paths that end above the strike contribute. The domestic rate is
                        // counted in full, and the foreign term is scaled by X/K.
                        inTheMoney = (ifxdf[iMC] > strike);
                        double kd = inTheMoney ? sums[iMC] : 0.0;

                        // Foreign rate contribution to the numerator
                        if ( foreignStochastic )
                        {
                            // Cap on the exchange rate level
                            double asymp = 1000.0;

                            // The FX level in the foreign term is capped at 1000. For example, X =
                            // 1500 and K = 1.2 use 1000/1.2 rather than 1500/1.2.
                            if ( ifxdf[iMC] < asymp )
                                kd -= inTheMoney ? ifxdfp * ifxdf[iMC] / strike : 0.0;
                            else
                                kd -= inTheMoney ?  ifxdfp * asymp / strike : 0.0;
                        }
                        // Discounted contribution of the path
                        ikd[iK] = ikd[iK] + kd / discount;
                    }
                }

                for ( int ja =0; ja < nStrikes; ja++ )
                {
                    // The Monte Carlo average ikd/nMC enters DupireFormula. DupireFormula reads
                    // tGrid[iT+1], which is why the time loop stops at nMaturities-2.
                    lvMatrix[iT][ja] = DupireFormula(_T2, tGrid[iT+1], strikesT2[ja], baseSurface, ikd[ja] / nMC);
                }
            }
        }
        /// <summary>
        /// given the correlations, calculate the correcting factors,
        /// taking into account whether each model is stochastic or
        /// degenerate
        /// </summary>
        private void CorrelationFactors(out double F11, out double F12,
                                        out double F21, out double F22, out double F23,
                                        double corr_df, double corr_dS, double corr_fS,
                                        bool domStochastic, bool forStochastic)
        {
            // Builds the lower-triangular factor of the FX/domestic/foreign correlation. Example:
            // corr_dS = 0.6, corr_fS = 0.3, corr_df = 0.5 give F12 = 0.8, F22 = (0.5 - 0.18)/0.8 =
            // 0.4 and F23 = sqrt(1 - 0.09 - 0.16) = 0.866.
            if ( !domStochastic )
            {
                // If DOM is not stochastic, then
                // DOM-S correlations are forced to 0.0
                corr_dS = 0.0;
                // The correlations are value parameters, so zeroing them here does not change the
                // fields.
                corr_df = 0.0;
            }

            F11 = corr_dS;
            F12 = Math.Sqrt(1 - corr_dS * corr_dS);
            if ( forStochastic )
            {
                F21 = corr_fS;
                // F12 is zero when |corr_dS| = 1. In that case F22 cannot be obtained by dividing
                // by F12, and corr_df must equal corr_fS times the sign of corr_dS.
                if ( F12.EqualTo(0.0,1.0e-13) )
                {
                    // If F12 == 0.0, the domestic rate and the FX are perfectly correlated,
                    // so corr_df must be consistent with corr_fS
                    if ( (corr_dS < 0.0 && !corr_df.EqualTo(-corr_fS,1.0e-13)) ||
                            (corr_dS > 0.0 && !corr_df.EqualTo(corr_fS,1.0e-13)) )
                        throw new Exception("Correlation matrix is not positive definite");
                    F22 = Math.Sqrt(1 - corr_fS * corr_fS);
                    F23 = 0.0;
                    return;
                }

                F22 = (corr_df - corr_dS * corr_fS) / F12;
                // The rest obviously follows from the other variables
                F23 =  1 - corr_fS * corr_fS - F22 * F22;
                // A negative remainder means the three correlations cannot come from one real
                // factorisation.
                if ( F23 < 0.0 )
                    throw new Exception("Correlation matrix is not positive definite");
                F23 = Math.Sqrt(F23);
                return;
            }
            // If the foreign rate is deterministic, all foreign loadings are zero and dWf1 stays
            // 0.
            F23 = F22 = F21 = 0.0;
        }
    }
}
