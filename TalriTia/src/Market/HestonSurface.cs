/*
 * Prices options with HestonFormula from a calibrated parameter vector, optionally with a
 * time-dependent part given by a step rate phi on a grid tPhi and its running integral intPhi.
 * Calibrate strips negative strikes and builds one HestonObjective over all expiries. It bounds
 * five free coordinates (three when time-dependent), minimises with a Simplex optimiser, and
 * expands the optimum through BuildParameters. Cache(t) stores the integrated phi at t for
 * ForwardPriceWithCache, so it must precede that call with the same t.
 */
using TalriTia.ClosedForms;
using TalriTia.Maths.Optimization;

namespace TalriTia.Market {
    /// <summary>
    /// Class for a Heston zero surface
    /// </summary>
    public class HestonSurface : ZeroSurface {

        /// <summary>
        /// isTimeDependent decides both how many coordinates are calibrated and whether the phi
        /// integral enters pricing.
        /// </summary>
        public HestonSurface(bool isTimeDependent_ = false)
            :base(true) {
            isTimeDependent = isTimeDependent_;
        }

        public override void Cache(double t) {
            // Without time dependence the integral is fixed at 0, so the phi arrays are not read.
            cacheIntPhi = (isTimeDependent) ? IntPhi(t) : 0.0;
        }

        public override double ForwardPrice(double t, double x, double fwd, bool isCall) {
            Cache(t);
            return ForwardPriceWithCache(t, x, fwd, isCall);
        }

        public override double ForwardPriceWithCache(double t, double x, double fwd, bool isCall) {
            // The strike is fwd*x because x is strike over forward.
            return HestonFormula.Price(t, fwd, fwd*x, isCall, parameters, cacheIntPhi, 
                CharacteristicConfig.FastQuadrature);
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
            int[] positiveAtmIdx;
            StripNegativeStrikes(strikes, impliedVols, atmIdx, out positiveStrikes, out positiveQuotes, out positiveAtmIdx);

            // Calibrator
            HestonObjective hestonObjective = new HestonObjective(times, forwards, 
                positiveStrikes, positiveQuotes, positiveAtmIdx, isTimeDependent);

            // Constraints
            Constraint constraint;
            
            double discount;
            double shortAdjust;

            bool stimeDepend = isTimeDependent;
            // Five coordinates without time dependence, three with it. The optional coordinates at
            // indices 1 and 2 are dropped, and i shifts the last two so they land at indices 3 and
            // 4, or 1 and 2.
            int nParameters = (stimeDepend) ? 3 : 5;                // 3 if time dependent
            double[] lwBound = new double[nParameters];
            double[] upBound = new double[nParameters];
            double[] initPoint = new double[nParameters];

            lwBound[0] = 0.001;
            upBound[0] = 0.2;
            initPoint[0] = 0.05;

            int i = 0;

            if (!stimeDepend) {
                lwBound[1] = -0.3;
                upBound[1] = 0.1;
                initPoint[1] = -0.1;

                lwBound[2] = 0.0;
                upBound[2] = 2.0;
                initPoint[2] = 1.0;

                i = 2;
            }

            lwBound[i + 1] = 0.01;
            upBound[i + 1] = 20.0;
            initPoint[i + 1] = 5.0;

            lwBound[i + 2] = 0.0;
            upBound[i + 2] = 20.0;
            initPoint[i + 2] = 2.0;
            
            // Set discount and calbration for short time pillar
            if (stimeDepend) {
                // The short-pillar settings go to both the constraint and the objective so they
                // share one shortAdjust.
                discount = -0.1;
                shortAdjust = 1.0;
                constraint = new HestonConstraintShort(shortAdjust, lwBound, upBound);
                hestonObjective.SetShort(discount, shortAdjust);
            } else {
                constraint = new HestonConstraint(lwBound, upBound);
            }

            // Fitness
            bool rescale = false;   // Does not yield good results
            Fitness fitness = new Fitness(hestonObjective, constraint, rescale);

            // Deltas
            double[] deltas = new double[nParameters];
            for (int j = 0; j < nParameters; j++) { 
                // The initial simplex step is a quarter of each range, e.g. [0.01, 20] gives
                // 4.9975 and [0.001, 0.2] gives 0.04975.
                deltas[j] = (upBound[j] - lwBound[j])/4.0;
            }

            // Tolerance
            double tolerance = 1e-8;      // Optimiser tolerance

            // Set simplex optimizer
            int maxIterations = 1000000;     // Enough time to converge or timeout
            int population = 1000;           // 1000 individuals in the population
            Optimizer optimizer = new Simplex(maxIterations, population, deltas, tolerance);
            optimizer.SetInitializationRange(lwBound, upBound);
            // The starting population holds only initPoint, and the bounds are given as the
            // initialisation range.
            optimizer.SetInitialPopulation(new double[1][].Set(initPoint));

            // Optimum and more calibration
            Point optimum = optimizer.Minimize(fitness);

            // Extend optimum to Heston parameters
            this.parameters = hestonObjective.BuildParameters(optimum.Coordinate);
            
            // Output
            if (isTimeDependent) {
                // Fills tPhi, phi and intPhi from the calibrated parameters; IntPhi and PhiGrid
                // read these arrays.
                hestonObjective.OptimumPhi(this.parameters, out tPhi, out phi, out intPhi);
            }
        }

        /// 
        /// Additional methods
        /// 
        
        public double[] Parameters() {
            return parameters;
        }

        public void PhiGrid(out double[] tPhi_, out double[] phi_) {
            tPhi_ = tPhi.Copy();
            phi_ = phi.Copy();
        }

        // Phi integration
        private double IntPhi(double t) {

            // Integral of the step rate phi: below 1e-8 it is 0, and past the last grid time it
            // extends at the last rate. Otherwise it continues from intPhi[pos] at rate phi[pos];
            // e.g. tPhi {0, 1, 2}, phi {0.1, 0.2, 0.3}, intPhi {0, 0.1, 0.3}, t = 1.5 with pos = 1
            // gives 0.1 + 0.2*0.5 = 0.2.
            double epsilon = 1e-8;
            double result;
            if (t < epsilon) {
                result = 0.0;
            } else if (t > tPhi.Back() - epsilon) {
                result = intPhi.Back() + phi.Back() * (t - tPhi.Back());
            } else {
                int pos = tPhi.UpperBound(t, epsilon) - 1;
                result = intPhi[pos] + phi[pos] * (t - tPhi[pos]);
            }

            return result;
        }

        private bool isTimeDependent;
        /// <summary>
        /// Sized for five entries until Calibrate replaces it with the array from BuildParameters.
        /// </summary>
        private double[] parameters = new double[5];

        private double[] tPhi;
        private double[] phi;
        private double[] intPhi;
        private double cacheIntPhi; // Integrated phi
    }
}
