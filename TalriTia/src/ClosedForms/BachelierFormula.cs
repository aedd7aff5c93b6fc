using System;
using System.Linq;
using TalriTia.Maths.Solvers;
using TalriTia.Maths.Functions;

/** @namespace TalriTia::ClosedForms
 * @brief closed forms for common statistical/probability distributions
 */
namespace TalriTia.ClosedForms {
    /// <summary>
    /// Normal (Bachelier) model option pricing and implied volatility.
    /// </summary>
    public class BachelierFormula {

        private const double stDevThreshold = 1e-7;

        /// <summary>
        /// stDev is the total standard deviation, sigma times sqrt(T), not the volatility itself.
        /// </summary>
        public static double Price(double F, 
                                    double K, 
                                    double stDev, 
                                    bool isCall) {
            if (stDev < 0) throw new Exception("Negative standard deviation in Bachelier formula");
            double optionType = isCall ? 1 : -1;
            
            // A very small standard deviation (it can actually be 
            // zero) can be generally ignored when pricing swaptions 
            // (or caps). In this case we have a max value so that it is
            // easy to prove that as the standard deviation goes to zero 
            // the value of the option tends to be equal to the intrinsic 
            // value: Max(F-X,0)

            if (stDev < stDevThreshold) {
                // Below 1e-7 the intrinsic value is returned. This avoids dividing by a near-zero
                // stDev in d1.
                return Math.Max(optionType * (F-K),0);
            }

            double fwd_minus_strike = optionType * (F - K);
            double d1 = fwd_minus_strike / stDev;
            Maths.Distributions.NormalDistribution N = new Maths.Distributions.NormalDistribution();

            // Example: a call with F=0.03, K=0.02 and stDev=0.01 gives d1=1, so the price is
            // 0.01*0.8413+0.01*0.2420, about 0.01083.
            return fwd_minus_strike * N.Cumulative(d1) + stDev * N.Density(d1);
        }

        /// <summary>
        /// Solves for sigma in [x1, x2] with Brent's method. Solver failures are rethrown with the
        /// original message added.
        /// </summary>
        public static double BachelierImpliedVolatility(double premium , double forward , double strike , double maturity , bool isCall , double x1 , double x2 ,int max_iter, double tol) {
            BachelierFunction func = new BachelierFunction(forward , strike , maturity, isCall);
            try {
                return new ZBrent(x1 , x2 , max_iter, tol).Solve(func, premium);
            } catch ( Exception ex ) {
                string msg = ex.Message;
                throw new Exception("Bachelier Implied Volatility root search could not find a solution: " + msg);
            }
        }

        /**
         * @brief Calculate Normal(Bachelier) implied vols from market
         * option prices, one per strike, normalized by the annuities
         */
        public static double[][] BlackToBachelierIV( double[] tFix, 
                                                    double[][] mktPrices,
                                                    double[][] swapRates,
                                                    double[][] annuities,
                                                    double [][] strikes,
                                                    bool isCall) {


            // Every row must have at least the column count of row 0, and all input arrays must
            // share that shape.
            int nRow = mktPrices.Length;
            int nCol = mktPrices[0].Length;
            
            double[][] result = new double[nRow][].SetSize(nCol);
            
            for (int i=0 ; i<nRow ; ++i){
                double tFix_ = tFix[i];
                for (int j=0 ; j<nCol ; ++j){
                    double fwd_ = swapRates[i][j];
                    // Premiums are divided by the annuity to get a forward premium. Example: fwd
                    // 0.03 searches sigma in [0, 0.3] with tolerance 3e-8.
                    result[i][j] = BachelierImpliedVolatility(mktPrices[i][j] / annuities[i][j], fwd_, strikes[i][j] , tFix_,
                                                                        isCall , 0.0 , 10.0 * fwd_ , 1000000, fwd_ * 1e-6);
                }
            }
            return result;
        }
    }

    /** @class BachelierFunction
	 * @brief Bachelier Function for implied vol solving
	 */
    class BachelierFunction : Function {
        private double fwd;
        private double strike;
        private double maturity;
        private bool optionType;
        public BachelierFunction(double fwd_ , double strike_ , double maturity_ , bool optionType_) :
        base() {
            fwd = fwd_;
            strike = strike_;
            maturity = maturity_;
            optionType = optionType_;
        }
        public override double Value(double x) {
            // The volatility is scaled by sqrt(maturity) into the total standard deviation that
            // Price expects.
            return BachelierFormula.Price(fwd , strike , x * Math.Sqrt(maturity) , optionType);
        }
    }
}
