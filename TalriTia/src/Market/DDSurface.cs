/*
 * Fits and evaluates a displaced diffusion option-price surface in which each expiry carries two
 * numbers, a volatility s and a skew b. Each is kept on a grid over the expiry axis and
 * interpolated separately in time. Calibrate strips negative strikes, obtains one (s, b) pair per
 * expiry from DDCalibrator, either by its slice optimisation or by its closed-form approximation,
 * and stores the pairs through SetCalibratedParameters. Pricing is two-step: Cache(t) loads the
 * interpolated s and b into fields, and ForwardPriceWithCache reads those fields, so the cached
 * pair must belong to the t later passed in.
 */
using System;
using TalriTia.ClosedForms;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Optimization;
using TalriTia.Maths.Solvers;

namespace TalriTia.Market {

    /// <summary>
    /// Class for a displaced diffusion zero surface
    /// </summary>
    public class DDSurface : SeparableZeroSurface {

        /// Inherited methods

        public DDSurface(string timeDirectionType) : base(timeDirectionType, modelVolatilityFlag : false) {
            // Instance field initializers run before this body, so the default names declared at
            // the end of the class are already set when they are used here.
            SetInterpolations(dfltInterpolations, dfltExtrapolations);
            modelVol = false;
        }

        public DDSurface(string timeDirectionType, string[] interpolations, string[] extrapolations)
            : base(timeDirectionType, modelVolatilityFlag : false) {
            SetInterpolations(interpolations, extrapolations);
            modelVol = false;
        }

        /// <summary>
        /// Requires exactly two names in each array: entry 0 builds the interpolation of sGrid and
        /// entry 1 that of bGrid; any other length throws before either interpolation is created.
        /// </summary>
        private void SetInterpolations(string[] interpolations, string[] extrapolations) {

            this.type = "DD";

            // Interpolation check
            if (interpolations.Length != 2 || extrapolations.Length != 2) {
                throw new Exception("Invalid sizes in interpolations in DisplacedDiffusion surface");
            }

            interpolationS = InterpolationFactory.Get(interpolations[0], extrapolations[0]);
            interpolationB = InterpolationFactory.Get(interpolations[1], extrapolations[1]);
        }

        /// <summary>
        /// Method to set calibrated parameters to C++ model
        /// </summary>
        /// <param name="tGrid">Grid in time</param>
        /// <param name="parameters">Array with vol and skew parameters</param>
        private void SetCalibratedParameters(double[] tGrid, double[][] parameters) {
            // The expiry axis must be set from tGrid before the grids go to the interpolations,
            // which read this.expiries; parameters[0] holds one volatility per expiry and
            // parameters[1] one skew per expiry.
            this.SetExpiryAxis(tGrid);
            sGrid = parameters[0].Copy();
            bGrid = parameters[1].Copy();
            interpolationS.SetGrids(this.expiries, this.sGrid);
            interpolationB.SetGrids(this.expiries, this.bGrid);
        }

        /// <summary>
        /// Overwrites the shared s and b fields with the time-interpolated pair; later cached
        /// pricing and volatility calls read them until the next Cache or CalculateAtExpiry.
        /// </summary>
        public override void Cache(double t) {
            s = interpolationS.Interpolate(t);
            b = interpolationB.Interpolate(t);
        }

        public override double ForwardPrice(double t, double x, double f, bool isCall) {
            Cache(t);
            return ForwardPriceWithCache(t, x, f, isCall);
        }

        public override double ForwardPriceWithCache(double t, double x, double f, bool isCall) {
            // The strike is rebuilt as f*x because x is strike over forward, and the volatility
            // becomes a total standard deviation s*sqrt(t), e.g. s = 0.2 at t = 4 gives 0.4.
            return DDFormula.Price(f, f * x, s * Math.Sqrt(t), isCall, b);
        }

        /// <summary>
        /// Calculation method to implement abstract method from ZeroSurface
        /// </summary>
        /// <param name="expIdx">Expiry index</param>
        /// <param name="x">Proportion of spot/forward</param>
        /// <returns></returns>
        protected override double CalculateAtExpiry(int expIdx, double x) {
            // Takes the pillar pair straight from the grids instead of through the interpolations,
            // then reuses the cached path at that pillar's expiry; s and b keep the pillar values
            // afterwards.
            s = sGrid[expIdx];
            b = bGrid[expIdx];
            return VolatilityWithCache(expiries[expIdx], x);
        }

        /// <summary>
        /// Calibrates surface parameters
        /// </summary>
        /// <param name="date"></param>
        /// <param name="quotes"></param>
        /// <returns></returns>
        public override void Calibrate(double[] times, double[] forwards, double[][] strikes, 
            double[][] impliedVols, int[] atmIdx) {

            // Check if a recalibration is required
            base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);

            // Strip negative strikes
            double[][] positiveStrikes, positiveQuotes;
            // Only positive strikes and their quotes reach either calibration path below.
            StripNegativeStrikes(strikes, impliedVols, out positiveStrikes, out positiveQuotes);

            // Calibrate cube
            double[][] parameters;

            // calibrationType is initialised to Approximation, so the per-expiry closed-form
            // branch is the default; the optimisation branch hands the whole slice loop to
            // SliceCalibration with this class's calibrator.
            if (calibrationType == DDCalibrationType.Optimization) {
                parameters = SliceCalibration(calibrator, times, forwards, positiveStrikes, positiveQuotes);
            } else {

                // By approximation

                // Loop over strikes
                int nExp = times.Length;
                // One fit per expiry: parameters[0][i] receives the volatility and
                // parameters[1][i] the skew returned for expiry i.
                parameters = new double[2][].SetSize(nExp);
                for (int i = 0; i < nExp; i++) {
                    double[] lsqp = calibrator.CalibrateByApproximation(times[i], forwards[i], 
                        positiveStrikes[i], positiveQuotes[i]);
                    parameters[0][i] = lsqp[0];
                    parameters[1][i] = lsqp[1];
                }
            }

            // Set properties
            SetCalibratedParameters(times, parameters);
        }
        
        /// 
        /// Additional methods
        /// 
        
        /// <summary>
        /// Returns vol and skwe parameters
        /// </summary>
        /// <param name="vol"></param>
        /// <param name="skw"></param>
        public void Parameters(out double[] times, out double[] vol, out double[] skew) {
            // The outputs are aligned by index, so times[i] pairs with vol[i] and skew[i].
            times = expiries.Copy();
            vol = sGrid.Copy();
            skew = bGrid.Copy();
        }

        // Calibrators
        DDCalibrator calibrator = new DDCalibrator();
        private DDCalibrationType calibrationType = DDCalibrationType.Approximation;

        private Interpolation interpolationS;
        private Interpolation interpolationB;

        // Parameters
        private double[] sGrid;
        private double[] bGrid;
        private double s;
        private double b;

        /// <summary>
        /// Entry 0 applies to the volatility grid and entry 1 to the skew grid, matching
        /// SetInterpolations.
        /// </summary>
        private string[] dfltInterpolations= new string[2] { "Volatility", "Linear" };
        private string[] dfltExtrapolations= new string[2] {"Constant",    "Constant"};
    }


    /// <summary>
    /// Calibrator for DD model
    /// </summary>
    public class DDCalibrator : SliceCalibrator {

        /// <summary>
        /// Every bound and start array has the volatility at index 0 and the skew at index 1. The
        /// volatility is kept in [0.001, 1] starting at 0.2, and the skew in [-8, 2] starting at 1.
        /// </summary>
        public DDCalibrator() {

            lwBound = new double[2] { 0.001, -8.0 };
            upBound = new double[2] { 1.0, 2.0 };
            initPoint = new double[2] { 0.2, 1.0 };

            SliceObjective sliceObjective = new PriceSliceObjective(new DDFormula(), false);
            // The one death-penalty flag is passed both to DDConstraint and to Set, so the two
            // agree.
            bool deathPenalty = true;
            Set(new DDConstraint(lwBound, upBound, deathPenalty), sliceObjective, deathPenalty, lwBound, upBound, initPoint);
        }

        /// <summary>
        /// Estimates (s, b) for one expiry without optimisation. It interpolates the quoted vols in
        /// moneyness K/F, regresses vols sampled at a few log-moneyness support points, and
        /// combines the at-the-money price with a fitted coefficient. Strike and vol arrays must
        /// have equal, non-zero length.
        /// </summary>
        public double[] CalibrateByApproximation(double t, double fwd, double[] strikes, double[] impliedVols) {

            Interpolation interpolator = null;

            int nStrikes = impliedVols.Length;
            if (strikes.Length != nStrikes) {
                throw new Exception("Inconsistent number of strikes and volatilities in DD surface fit");
            }

            if (nStrikes < 1) {
                throw new Exception("No market data to fit DD surface");
            } else if (nStrikes == 1) {

                // A single quote cannot show a skew, so its vol is returned as s with a skew of
                // 1.0.
                return new double[2] { impliedVols[0], 1.0 };
            } else if (nStrikes == 2) {

                // Two quotes get linear interpolation with flat extrapolation; three or more use
                // the FlatSpline/Specific pair.
                interpolator = InterpolationFactory.Get("Linear", "Constant");
            } else {

                interpolator = InterpolationFactory.Get("FlatSpline", "Specific");
            }

            // K/F
            double[] moneynessGrid = new double[nStrikes];
            for (int i = 0; i < nStrikes; i++) {
                // Moneyness grid, e.g. strike 0.03 against forward 0.025 gives 1.2.
                moneynessGrid[i] = strikes[i] / fwd;
            }

            // Interpolation config
            interpolator.SetGrids(moneynessGrid, impliedVols);
           
            // Calculate ATM parameters
            double tSqT = Math.Sqrt(t);
            bool isCall = true;
            double x = 1.0;
            // Total ATM standard deviation: the interpolated vol at moneyness 1 times sqrt(t),
            // e.g. 0.25 at t = 0.64 gives 0.2.
            double sig = interpolator.Interpolate(x)*tSqT;

            // With forward and strike both 1 the Black price is already per unit of forward;
            // dividing by x = 1 leaves it unchanged.
            double atmPrice = BlackFormula.Price(x, x, sig, isCall)/x;  // Normal price

            // Calculate support points
            double[] probs = new double[5] { 0.1, 0.25, 0.5, 0.75, 0.9 };
            int nProbs = probs.Length;
            double[] defaultPoints = new double[1 + nProbs];
            defaultPoints[0] = 0.0;
            double lsig2 = Math.Pow(sig, 2.0);
            for (int i = 0; i < nProbs; i++) {
                // Support points in log-moneyness are 0 and -sig^2/2 plus the normal quantile of p
                // times sig. For sig = 0.2, p = 0.1 gives -0.02 - 1.2816*0.2 = -0.2763, p = 0.5
                // gives -0.02 and p = 0.9 gives 0.2363.
                defaultPoints[i+1] = -0.5*lsig2 + NormalFunction.CumulativeInverse(probs[i])*sig;
            }

            // Sort and remove duplicates
            Array.Sort(defaultPoints);
            // Points can coincide; for example, all six equal 0 when sig is 0. After removing
            // duplicates, nPoints can therefore be below six.
            defaultPoints = defaultPoints.RemoveDuplicates();
            int nPoints = defaultPoints.Length;

            // Calculate support volatilities
            double[][] supPoints = new double[nPoints][].SetSize(1);
            double[] estimators   = new double[nPoints];
            for (int i = 0; i < nPoints; i++) {
                supPoints[i][0] = defaultPoints[i];                     // lnK
                // Each point is mapped back to K/F = exp(lnK), because the interpolator is keyed
                // on moneyness, and the vol found there is the regression target.
                estimators[i] = interpolator.Interpolate(Math.Exp(supPoints[i][0]));                // sig
            }

            // Regression
            LeastSquaresSolver lssq = new LeastSquaresLinearSolver(new LUSolver());
            int numFactors = 1;
            int exponent = 2;
            RegressionFunction[] basisFunctions = RegressionFunctionFactory
                .GetRegressionFunctions(numFactors, exponent);
            

            double[] lssqParams = new double[basisFunctions.Length];
            // One-factor regression of exponent 2 of the sampled vols on log-moneyness; only the
            // coefficient at index 1 is used below.
            lssq.Regress(out lssqParams, supPoints, estimators, basisFunctions);

            // Derivatives
            double d1  = -NormalFunction.Cumulative(-0.5*sig); // Black d1
            double dsigda = Maths.Constant.C_SQRT2PI;
            // sum adds to d1 the index-1 coefficient scaled by sqrt(t)/sqrt(2*pi) and by
            // exp(-sig^2/8). atm then divides 1 + 2*sum by the ATM price and becomes the returned
            // skew.
            double sum = d1 + tSqT / dsigda * lssqParams[1]*Math.Exp(-lsig2/8.0);          // d(Black)/da
            double atm = (1.0 + 2.0 * sum)/atmPrice;       // d2(Black)/da2
            double nu;

            // When atm is zero, the quantile formula would divide by zero, so the volatility falls
            // back to atmPrice*sqrt(2*pi)/sqrt(t); e.g. atmPrice 0.08 at t = 1 gives about 0.2005.
            if (atm.EqualTo(0.0)) {
                nu = atmPrice*dsigda/tSqT;
            } else {
                nu = -2.0*NormalFunction.CumulativeInverse(-sum)/atm/tSqT;   // d2(Black)/da2
            }

            // The order matches parameters[0] (volatility) and parameters[1] (skew) in
            // DDSurface.Calibrate.
            return new double[2]{ nu, atm };
        }


        /// <summary>
        /// Differential evolution with 100000 iterations and 100 individuals; the third argument
        /// scales with nParameters and the last two are fixed at 0.9.
        /// </summary>
        protected override Optimizer Optimizer() {

            int maxIterations = 100000;                      // Enough time to converge or timeout
            int populationSize = 100;                        // 100 individuals in the population
            return new DifferentialEvolution(maxIterations, populationSize, 5*nParameters, 0.9, 0.9);
        }
    }


    /// <summary>
    /// DD constraint
    /// </summary>
    public class DDConstraint : SliceZeroSurfaceConstraint {

        /// <summary>
        /// Bounds must have exactly two entries; previousVariance holds the single total variance
        /// carried over from the previous slice.
        /// </summary>
        public DDConstraint(double[] lwBound_, double[] upBound_, bool deathPenalty_ = true)
            :base(lwBound_, upBound_, deathPenalty_) {

            if (lwBound.Length != 2 || upBound.Length != 2) {
                throw new Exception("The number of parameters should be 2 for Displaced Diffusion constraint");
            }
            previousVariance = new double[1];
        }

        /// <summary>
        /// A point passes only if the base constraint accepts it and, when checkForwardVariance is
        /// set, s^2*newT is strictly above the previous variance. For example, previous s = 0.2 at
        /// t = 1 gives 0.04, so at newT = 2 s must exceed sqrt(0.02) = 0.1414.
        /// </summary>
        public override bool Satisfied(double[] x) {

            // Start with base implementation
            bool satisfied = base.Satisfied(x);

            if (satisfied) {

                if (checkForwardVariance) {

                    // First vol
                    double firstVol = x[0];
                    satisfied = (firstVol*firstVol*newT > previousVariance[0]);
                }
            }

            return satisfied;
        }

        /// <summary>
        /// Must run before Satisfied checks a new slice: it stores both times and, with the
        /// forward-variance check on, the previous volatility squared times previousT, which is the
        /// threshold Satisfied compares against.
        /// </summary>
        public override void Update(double previousT_, double[] previousPoint, double newT_) {

            // Base update
            previousT = previousT_;
            newT = newT_;

            // Additional variables
            if (checkForwardVariance) {
                double lastVol = previousPoint[0];
                previousVariance[0] = lastVol * lastVol * previousT;
            }
        }

        // Additional variables to track variances
        private double[] previousVariance;
    }
}
