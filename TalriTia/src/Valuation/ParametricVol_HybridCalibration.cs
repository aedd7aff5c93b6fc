using System;
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Optimization;


namespace TalriTia.Valuation
{
    // ParametricLVHWCalibration
    /// <summary>
    /// Calibration of the FX/ST process to a vol Surface with a ParametricDD volatility
    /// and two HullWhite processes for domestic and foreign rates.Calibration can be with
    /// the DD or the Black volatilities, depending on the method being called
    /// </summary>
    public class ParametricLVHWCalibration : ParametricVolatilityFXCalibration
    {
        // members
        private HullWhite domModel;
        private HullWhite forModel;
        private HWVolatility domVol;
        private HWVolatility forVol;
        private double rhodf;         // Foreign interest rate | Domestic interest rate correlation
        private double rhodS;         // FX | Domestic interest rate correlation
        private double rhofS;         // FX | Foreign interest rate correlation

        private bool correctPiterbarg;

        /// <summary>
        /// Eight-point rule used for the Piterbarg weights over each grid interval.
        /// </summary>
        private GaussLegendre integrator = new GaussLegendre(8);
        /// <summary>
        /// Calibrated skews are clamped to [-10, 10].
        /// </summary>
        private const double betaThreshold = 10.0;
        private PiterbargIntegrand integrand;

        #region Constructors
        /// <summary>
        /// Constructs the parametric calibrator given the domestic and foreign Hull-White models
        /// </summary>
        /// <param name="baseSurface_">Implied term structure(s) for reference</param>
        /// <param name="domModel_">Domestic short-rate model</param>
        /// <param name="forModel_">Foreign short-rate model</param>
        /// <param name="rhodf_">Domestic-foreign volatility correlation</param>
        /// <param name="rhodS_">Domestic-FX volatility correlation</param>
        /// <param name="rhofS_">Foreign-FX volatility correlation</param>
        /// <param name="correctPiterbarg_">Whether the skew weights use Piterbarg's correction</param>
        public ParametricLVHWCalibration(TalriTia.Market.VolatilitySurface baseSurface_, Model domModel_, Model forModel_, double rhodf_, double rhodS_, double rhofS_, bool correctPiterbarg_ = false)
            : base(baseSurface_)
        {
            // `is` is false for null, so a null model also throws.
            if (domModel_ is HullWhite)
                domModel = (HullWhite) domModel_;
            else
                throw new Exception("Calibration only allowed with domestic Hull-White model");

            if (forModel_ is HullWhite)
                forModel = (HullWhite) forModel_;
            else
                throw new Exception("Calibration only allowed with foreign Hull-White model");

            rhodf          = rhodf_;
            rhodS          = rhodS_;
            rhofS          = rhofS_;
            correctPiterbarg = correctPiterbarg_;
        }
        #endregion

        #region InstantaneousBlack3F

        /// <summary>
        /// Calculates the instantaneous volatility parameters given ATM implied volatiltities
        /// </summary>
        /// <param name="impliedT">Implied time grid</param>
        /// <param name="impliedS">Implied volatilities</param>
        /// <param name="tGrid">Model time grid</param>
        /// <param name="sGrid">Model sigmas</param>
        /// <param name="fitReports">Array of N-1 FitReports</param>
        public void InstantaneousBlack3F(double[] impliedT, double[] impliedS,
                                         out double[] tGrid, out double[] sGrid,
                                         SpotFXFitReport[] fitReports)
        {
            // nGrid is the dimension of all grids, where
            // dimensions of sGrid and tGrid are nGrid
            // tGrid[0] = 0, sGrid[nGrid - 1] = sGrid[nGrid - 2]

            // dimension of inputGrids is nGrid - 1
            // impliedT[0] > 0

            int nGrid = impliedT.Length + 1;

            // build time grid and implied integrated variances
            tGrid = new double[nGrid];

            // Market total variance to each pillar. For example, a 10% vol at T = 2 gives 0.02.
            var integratedVarFX = new double[nGrid];
            integratedVarFX[0] = 0.0;
            tGrid[0] = 0.0;

            for (int i = 0; i < nGrid - 1; i++)
            {
                double T     = impliedT[i];
                integratedVarFX[i + 1] = Math.Pow(impliedS[i], 2) * T;
                tGrid[i+1]   = T;
            }

            domVol   = domModel.Volatility();
            forVol   = forModel.Volatility();

            // will contain sigmas instantaneous terminal value 
            sGrid = new double[nGrid];

            // first iteration only, the model has no instantaneous volatility cumulated value
            double cumulatedInstVolVarFX = 0.0;

            // Bootstraps one sigma per interval so that the model FX variance to T matches the
            // market. Earlier sigmas stay fixed.
            for (int iter = 0; iter < nGrid - 1; iter++)
            {
                // input variables
                double t_ = tGrid[iter], T = tGrid[iter + 1];

                // cumulated instantaneous integrated variance of the FX process model
                double sumInstVolVarFX = cumulatedInstVolVarFX;

                // cross terms of the previous FX volatilities with the bond volatilities
                for (int k = 0; k < iter; k++)
                {
                    // These cross terms depend on T, so they are recomputed for every maturity and
                    // are not kept in the cumulated sum.
                    sumInstVolVarFX += 2.0 * sGrid[k] * (rhodS * domVol.IntVolBond(tGrid[k], tGrid[k + 1], T) - rhofS * forVol.IntVolBond(tGrid[k], tGrid[k + 1], T));
                }

                sumInstVolVarFX += domVol.IntVolBond2(0.0, T, T);
                sumInstVolVarFX += forVol.IntVolBond2(0.0, T, T);

                // domestic-foreign covariance
                HWCovariance integrator2 = new HWCovariance(domVol, forVol, rhodf);
                // The minus sign is the domestic-foreign bond covariance term.
                sumInstVolVarFX += -2.0 * integrator2.IntVolPdPf(0.0, T, T);

                // quadratic equation in the terminal sigma
                double invT_      = T - t_;
                double correction = rhodS * domVol.IntVolBond(t_, T, T) - rhofS * forVol.IntVolBond(t_, T, T);

                // Solves sigma^2*invT_ + 2*sigma*correction + delta = 0 and takes the larger root.
                // Example: invT_ = 1, correction = 0.01, delta = -0.0099 give discr = 0.01 and
                // sigma = 0.09.
                double delta      = sumInstVolVarFX - integratedVarFX[iter + 1];
                double discr      = correction * correction - invT_ * delta;

                // calculate sigma, and cumulate the (forward) instantaneous var FX

                string warning = "";
                double sigma;
                // With no real root, sigma is floored at 0, so this interval adds no variance and
                // later pillars must absorb it.
                if (discr < 0.0)
                {
                    sigma = 0.0;
                    warning = "Warning: no solution to hybrid calibration: model volatility floored at 0. ";
                }
                else
                {
                    sigma     = (-correction + Math.Sqrt(discr)) / invT_;
                }
                // Holds only the sigma^2*dt terms; the cross terms are rebuilt on each pass.
                cumulatedInstVolVarFX += sigma * sigma * invT_;
                sGrid[iter] = sigma;

                // The caller must supply at least nGrid-1 fit reports.
                fitReports[iter].ModelTime               = tGrid[iter];
                fitReports[iter].ModelVolatility         = sGrid[iter];
                fitReports[iter].CalibrationWarning      = warning;
            }
            // nGrid points bound nGrid-1 intervals, so the last point repeats the previous sigma.
            // For example, with nGrid = 5, sGrid[4] = sGrid[3].
            sGrid[nGrid - 1] = sGrid[nGrid - 2];
        }

        #endregion

        #region InstantaneousDD3F
        /// <summary>
        /// Calculates the instantaneous volatility parameters given two ATM implied term structures
        /// </summary>
        public void InstantaneousDD3F(double[] impliedT, double[] impliedS, double[] impliedB, 
                                      out double[] tGrid, out double[] sGrid, out double[] bGrid, DDFXCalibrationReport report)
        {
            //nGrid is the dimension of t b and s grid
            int nGrid = impliedT.Length + 1;

            // collect the spot fx fit reports
            var fitReports = new DDFXFitReport[nGrid - 1];
            for (int i = 0; i < nGrid - 1; i++)
                fitReports[i] = new DDFXFitReport();

            // calculate the instantaneous volatilities
            InstantaneousBlack3F(impliedT, impliedS,out tGrid, out sGrid, fitReports);

            // b grid
            bGrid = new double[nGrid];

            // extra warnings
            const string skewThresholdWarning = "Warning: skew threshold used in calibration.";
            const double abBthreshold = 1.0e-6;
            // variance on FX process for weighting factors according to piterbarg
            var varFX = VarFX(tGrid, sGrid);

            // Piterbarg's
            if (correctPiterbarg)
                integrand = new PiterbargIntegrand(tGrid, sGrid, domVol, forVol, rhodf, rhodS, rhofS);

            for (int iter = 0; iter < nGrid - 1; iter++)
            {
                double T = tGrid[iter + 1];
                // Square of the market total variance. For example, 10% at T = 2 gives 0.02^2 =
                // 0.0004.
                double aTsq = Math.Pow(Math.Pow(impliedS[iter], 2.0) * T, 2.0);
                double bT = impliedB[iter];

                //calculate the weighting factors
                var wi = Weights(iter + 1, tGrid, sGrid, varFX);

                //the middle part of the weighted devolatilized sum
                double mPart = 0.0;
                // Beta solves aTsq*(bT-1) = sum over k<iter of (b_k-1)*w_k + (beta-1)*wT. Example:
                // aTsq = 0.0004, bT = 0.5, mPart = 0 and wT = 0.0004 give beta = 0.5.
                for (int k = 0; k < iter; k++)
                    mPart += (bGrid[k] - 1.0) * wi[k];

                // the terminal weight
                var wT = wi.Back();

                string fitReportWarning = fitReports[iter].CalibrationWarning;
                string warning = "";
                // If the sigma for this interval was floored, the skew is set to 1 and not solved.
                if (fitReportWarning == "")
                {
                    // Avoid dividing by zero

                    if (Math.Abs(wT) < abBthreshold)
                    {
                        // |wT| is raised to 1e-6 before the division.
                        wT = MathTools.Sign(wT) * abBthreshold;
                        warning = skewThresholdWarning;
                    }
                    double beta = 1.0 + (aTsq * (bT - 1.0) - mPart) / wT;

                    if (Math.Abs(beta) > betaThreshold)
                    {
                        beta = MathTools.Sign(beta) * betaThreshold;
                        warning = skewThresholdWarning;
                    }
                    bGrid[iter] = beta;
                }
                else
                {
                    bGrid[iter] = 1.0;
                    warning += "Skew parameter set to 1.";
                }

                fitReports[iter].ModelSkew               = bGrid[iter];
                fitReports[iter].MarketTime              = impliedT[iter];
                fitReports[iter].AverageVolatility       = impliedS[iter];
                fitReports[iter].AverageSkew             = impliedB[iter];
                // Appended, so the sigma warning is kept.
                fitReports[iter].CalibrationWarning      += warning;

            }
            // The last point repeats the previous skew, as with sGrid.
            bGrid[nGrid - 1] = bGrid[nGrid - 2];
            report.FitReports = fitReports;
        }
        #endregion

        #region Weights
        /// <summary>
        /// Returns i weights, one per interval up to tGrid[i]. Without the correction they
        /// telescope to ipl[i]^2. For example, ipl = [0, 0.01, 0.03] gives [0.0001, 0.0008].
        /// </summary>
        private double[] Weights(int i, double[] tGrid, double[] sGrid,double[] varFX)
        {
            var wi = new double[i];
            double T = tGrid[i];
            var ipl = IntegralPartialLambda(i, tGrid, sGrid,varFX);

            // Piterbarg's correction
            if (!correctPiterbarg)
            {
                for (int j = 0; j < i; j++)
                {
                    wi[j] = (Math.Pow(ipl[j + 1], 2.0) - Math.Pow(ipl[j], 2.0));
                }
            }
            else
            {
                // SetMaturity must come before SetIndex, which reads ipl[j].
                integrand.SetMaturity(T, ipl);
                for (int j = 0; j < i; j++)
                {
                    integrand.SetIndex(j);
                    // The factor 2 matches the derivative of the squared lambda in the uncorrected
                    // weights.
                    wi[j] = 2.0 * integrator.Integrate(integrand, tGrid[j], tGrid[j + 1]);
                }

            }
            return wi;
        }

        private double[] VarFX(double[] tGrid, double[] sGrid)
        {
            int nGrid = tGrid.Length;

            var varFX = new double[nGrid];

            // the cumulated variance starts at zero
            varFX[0] = 0.0;

            for (int i = 1; i < nGrid; i++)
            {
                // Cumulative sigma^2*dt. For example, s = [0.1, 0.2] and t = [0, 1, 3] give [0,
                // 0.01, 0.09].
                varFX[i] = varFX[i - 1] + Math.Pow(sGrid[i - 1], 2.0) * (tGrid[i] - tGrid[i - 1]);
            }

            return varFX;
        }

        /// <summary>
        /// Cumulated FX variance plus sigma-weighted bond-vol correlation terms, all measured to
        /// the same maturity T. ipl[0] stays 0 because varFX[0] is 0.
        /// </summary>
        private double[] IntegralPartialLambda(int i, double[] tGrid, double[] sGrid, double[] varFX)
        {
            // ipl is an array of length i + 1,
            // goes from PartialLambda[0] = 0.0
            // up to the i element
            double T = tGrid[i];
            var ipl = new double[i + 1];
            ipl[0] = 0.0;
            for (int j = 1; j < i + 1; j++)
            {
                double sigma = sGrid[j - 1];
                double domVolCorrection = rhodS * domVol.IntVolBond(tGrid[j-1],tGrid[j],T);
                double forVolCorrection = rhofS * forVol.IntVolBond(tGrid[j-1], tGrid[j], T);
                double deltaVolCorrection = sigma * (domVolCorrection-forVolCorrection);

                ipl[j] = ipl[j - 1] + deltaVolCorrection;
            }

            // add the cumulated FX variance
            for (int j = 0; j < i + 1; j++)
            {
                ipl[j] += varFX[j];
            }

            return ipl;
        }
        #endregion
    }

    #region Integrand
    // Implements the integrand in the integral used to calculate the covariance effect
    internal class PiterbargIntegrand : Function
    {
        private double[] tGrid;
        private double[] sGrid;
        private double[] ipl;
        private HWVolatility domVol;
        private HWVolatility forVol;
        private double rhodf;
        private double rhodS;
        private double rhofS;
        private double maturity;
        private double ts;
        private double fxVol;
        private double lambdaIntStart;


        public PiterbargIntegrand(
                                    double[] tGrid_,
                                    double[] sGrid_,
                                    HWVolatility domVol_,
                                    HWVolatility forVol_,
                                    double rhodf_,
                                    double rhodS_,
                                    double rhofS_
            )
        {
            tGrid   = tGrid_.Copy();
            sGrid   = sGrid_.Copy();
            domVol  = domVol_;
            forVol  = forVol_;
            rhodf   = rhodf_;
            rhodS   = rhodS_;
            rhofS   = rhofS_;
        }

        /// <summary>
        /// Lambda grows from its value at the interval start ts; the integrand is the local drift
        /// times that lambda.
        /// </summary>
        public override double Value(double x)
        {
            // x is the integration variable
            double vBond = rhodS * domVol.VolBond(x, maturity) - rhofS * forVol.VolBond(x, maturity);
            double vBondIntegrated = rhodS * domVol.IntVolBond(ts, x, maturity) - rhofS * forVol.IntVolBond(ts, x, maturity);
            double volIntegrated = fxVol * (fxVol * (x - ts) + vBondIntegrated);

            double lambdaIntEnd = lambdaIntStart + volIntegrated;
            double drift = fxVol * (fxVol + vBond);
            return drift * lambdaIntEnd;
        }

        public void SetMaturity(double maturity_, double[] ipl_)
        {
            maturity = maturity_;
            ipl      = ipl_.Copy();
        }

        public void SetIndex(int j)
        {
            ts = tGrid[j];
            fxVol = sGrid[j];
            lambdaIntStart = ipl[j];
        }
    }
#endregion
}
