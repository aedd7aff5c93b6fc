using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Optimization;
using TalriTia.Maths.Solvers;
using System;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Black callable
    /// </summary>
    public class BlackCallable
    {
        
        /// <summary>
        /// Black formula for perpetual call
        /// </summary>
        /// <param name="r"> The continuously compounded rate </param>
        /// <param name="d"> The continuously compounded dividend yield </param>
        /// <param name="sigma"> The black vol </param>
        /// <param name="S0"> The spot </param>
        /// <param name="K"> The strike </param>
        /// <returns> The price </returns>
        public static double PerpetualCall(double r, double d, double sigma, double S0, double K)
        {
            double sigma2 = sigma * sigma;
            double muPhi = r - d - 0.5 * sigma2;
            double delta = muPhi * muPhi + 2 * sigma2 * r;

            // Positive root of sigma^2/2 Phi^2 + (r - d - sigma^2/2) Phi - r = 0. Example: r = d =
            // 0.05 and sigma = 0.2 give Phi ≈ 2.158.
            double Phi = (-muPhi + System.Math.Sqrt(delta)) / sigma2;

            // With d = 0 the root is exactly 1, and StarB below would divide by zero.
            if (DoubleExtension.EqualTo(Phi, 1, 1e-13))
            {
                throw new System.Exception("Phi is 1, cannot find solution in Black perpetual call");
            }
            // Optimal exercise level; with Phi ≈ 2.158 it is about 1.864 K.
            double StarB = Phi / (Phi - 1) * K;

            double price;


            if (StarB > S0)
            {
                // Below the level the holder waits; the value rises as (S0 / StarB)^Phi up to
                // StarB - K at the level.
                price = (StarB - K) * System.Math.Pow(S0 / StarB, Phi);
            }
            else
            {
                // At or above the level, exercise is immediate.
                price = System.Math.Max(S0 - K, 0);
            }



            return price;
        }


        /// <summary>
        /// Black formula for american callable (put or call), expressed as a one time barrier + asset or nothing + cash or nothing
        /// </summary>
        /// <param name="T"> The option expiry </param>
        /// <param name="S0"> The spot </param>
        /// <param name="K"> The strike </param>
        /// <param name="r"> The continuously compounded rate </param>
        /// <param name="q"> The continuously compounded dividend yield </param>
        /// <param name="sigma"> The black vol </param>
        /// <param name="isCall"> Is it a call or a put </param>
        /// <param name="B0"> The barrier </param>
        /// <param name="alpha"> The call trigger </param>
        /// <returns> The price </returns>
        static public double AmericanAsBarrier(double T, double S0, double K, double r, double q, double sigma, bool isCall, double B0, double alpha)
        {
            //useful variables
            double annuity = System.Math.Exp(alpha * T);
            double price_one_time = 0;
            double asset_or_nothing = 0;
            double cash_or_nothing = 0;

            // Only the "Invalid probability" failure becomes -1e20. The objectives negate this
            // value, so an infeasible (B0, alpha) scores as the worst point for the minimiser.
            try
            {
                // Knock-out vanilla on the boundary B0, with strike K / annuity and dividend q +
                // alpha, rescaled by annuity below. isUp = isCall, so a call is cut by an upper
                // boundary and a put by a lower one.
                price_one_time = Black1AssetBarrier.Continuous(T, S0, B0, K / annuity, r, q + alpha, sigma, isCall, false, isCall);
                // First-touch rebates of B0 and of K paid at hit; their difference, signed by phi,
                // is the exercise value collected on hitting the boundary.
                asset_or_nothing = Black1AssetBarrier.FirstTouch(T, S0, B0, B0, r - alpha, q, sigma, isCall, true);
                cash_or_nothing = Black1AssetBarrier.FirstTouch(T, S0, B0, K, r, q + alpha, sigma, isCall, true);
            }
            catch (System.Exception e)
            {
                if (e.Message == "Invalid probability")
                    return -1e20;
                throw;
            }


            double phi = isCall ? 1 : -1;


            return annuity * price_one_time + phi * (asset_or_nothing - cash_or_nothing);
        }


        /// <summary>
        /// Black formula for american put/call - Continuous Barriers
        /// </summary>
        /// <param name="T"> The option expiry </param>
        /// <param name="S0"> The spot </param>
        /// <param name="K"> The strike </param>
        /// <param name="r"> The continuously compounded rate </param>
        /// <param name="q"> The continuously compounded dividend yield </param>
        /// <param name="sigma"> The black vol </param>
        /// <param name="isCall"> Is it a call  </param>
        /// <param name="BK"> The strike's barrier </param>
        /// <param name="low_a"> The low end of the alpha calibration </param>
        /// <param name="up_a"> The up end of the alpha calibration </param>
        /// <param name="B0"> The fitted optimal barrier (out) </param>
        /// <param name="alpha"> The fitted optimal alpha (out) </param>
        /// <returns> The price </returns>
        public static double American(double T, double S0, double K, double r, double q
            , double sigma, bool isCall, double BK, double low_a, double up_a, out double B0, out double alpha)
        {
            // Barrier search range: lb < ub needs BK > 1 for a call and BK < 1 for a put.
            var lb = new double[] { isCall ? K : BK * K, 0 };
            var ub = new double[] { isCall ? BK * K : K, 0 };
            // The alpha range shrinks with maturity: T = 5 scales low_a by e^-1 ≈ 0.368 and up_a
            // by e^-0.5 ≈ 0.607. Calls search negative alpha.
            var alpha_low = low_a * System.Math.Exp(-T / 5);
            var alpha_high = up_a * System.Math.Exp(-T / 10);
            lb[1] = isCall ? -alpha_high : alpha_low;
            ub[1] = isCall ? -alpha_low : alpha_high;
          
            var x0 = new double[] { 0.5 * (lb[0] + ub[0]), 0.5 * (lb[1] + ub[1]) };

            var cHandle = new RangeConstraint(lb, ub, true);

            var objective1 = new AmericanObjective2D(T, S0, K, r, q, sigma, isCall);

            var fitness = new Fitness(objective1, cHandle, false);

            var tolerance = 1e-6;
            var F = 100;
            var R = 100;

            // The initial simplex steps are a quarter of each range width, starting from the
            // midpoint.
            var initialStepSize = new double[] { Math.Abs(ub[0] - lb[0]) * 0.25, Math.Abs(ub[1] - lb[1]) * 0.25 };

            var optH = new Simplex(F, R, initialStepSize, tolerance);
            optH.SetInitialPoint(x0);
            // The objective is the negated price, so the minimum is the highest price over the
            // fitted boundaries. The negated fitness is returned, and its coordinates are the
            // fitted B0 and alpha.
            var PointOpt = optH.Minimize(fitness);
            B0 = PointOpt.Coordinate[0];
            alpha = PointOpt.Coordinate[1];
            return -PointOpt.Fitness;
        }



        /// <summary>
        /// Black formula ofr american put/call - discrete barrier
        /// </summary>
        /// <param name="T">The option expiry</param>
        /// <param name="S0">The spot</param>
        /// <param name="K">The strike </param>
        /// <param name="r">The continuously compounded rate</param>
        /// <param name="q">The continuously compounded dividendyield</param>
        /// <param name="sigma">The black vol</param>
        /// <param name="isCall">is it a call</param>
        /// <param name="TB">The barrier start year </param>
        /// <param name="B">The barrier</param>
        /// <returns>The price</returns>
        static public double BermudanAsBarrier(double T, double S0, double K, double r, double q, double sigma, bool isCall, double TB, double B)
        {
            double s_tb = S0 * System.Math.Exp((r - q) * TB);
            double s_t = S0 * System.Math.Exp((r - q) * T);

            double vol_tb = sigma * System.Math.Sqrt(TB);
            double vol_t = sigma * System.Math.Sqrt(T);


            // One-time knock-out: a call survives to T only if its level at TB is below B (a put
            // only if above), then pays the vanilla at T.
            double price_one_time = System.Math.Exp(-r * T) * Black1AssetBarrier.OneTime(s_tb, B, vol_tb, s_t, K, vol_t, isCall, false, isCall);
            // The Black value with strike B, plus (B - K) times the probability of finishing
            // beyond B, gives E[(S - K) 1{S > B}] for a call: exercise at TB when the level is
            // beyond B.
            double price_plain_vanilla = System.Math.Exp(-r * TB) * BlackFormula.Price(s_tb, B, vol_tb, isCall);

            NormalDistribution n = new NormalDistribution();
            int phi = isCall ? 1 : -1;

            double extra_term = System.Math.Exp(-r * TB) * phi * (B - K) * n.Cumulative(phi * (System.Math.Log(s_tb / B) / vol_tb - 0.5 * vol_tb));
            return price_one_time + price_plain_vanilla + extra_term;
        }


        /// <summary>
        /// Black formula for callable Bermudan put/call
        /// </summary>
        /// <param name="T">The option expiry</param>
        /// <param name="S0">The spot</param>
        /// <param name="K">The strike</param>
        /// <param name="r">The continuously compounded rate</param>
        /// <param name="q">The continuously compounded dividend yield</param>
        /// <param name="sigma">The black vol</param>
        /// <param name="isCall">Is it a call</param>
        /// <param name="TB">The barrier start year </param>
        /// <param name="B">The barrier out</param>
        /// <returns>The price</returns>
        public static double Bermudan(double T, double S0, double K, double r, double q, double sigma, bool isCall, double TB, out double B)
        {
            //create the objective
            BermudanObjective obj = new BermudanObjective(T, K, r, q, sigma, isCall, TB);

            double low, high;

            //create solver
            if (isCall)
            {
                low = K;
                high = 10 * K;

            }
            else
            {
                low = 0.1 * K;
                high = K;
            }

            // A call's exercise level is searched in [K, 10K], a put's in [0.1K, K].
            ZBrent solver = new ZBrent(low, high, 100, 1e-8);

            //calibrate
            B = solver.Solve(obj, 0);

            //return price from closed form
            return BermudanAsBarrier(T, S0, K, r, q, sigma, isCall, TB, B);
        }



    }

    /// <summary>
    /// American Objective
    /// </summary>
    internal class AmericanObjective1D : Function
    {
        //option details
        private double T;
        private double S0;
        private double K;
        private double r;
        private double q;
        private double sigma;
        private bool isCall;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="T_"> The option expiry </param>
        /// <param name="S0_"> The spot </param>
        /// <param name="K_"> The strike </param>
        /// <param name="r_"> The continuously compounded rate </param>
        /// <param name="q_">The continuously compounded dividend yield</param>
        /// <param name="sigma_">The black vol</param>
        /// <param name="isCall_">Is it a call</param>
        public AmericanObjective1D(double T_, double S0_, double K_, double r_, double q_, double sigma_, bool isCall_)
        {
            T = T_;
            S0 = S0_;
            K = K_;
            r = r_;
            q = q_;
            sigma = sigma_;
            isCall = isCall_;
        }

        /// <summary>
        /// The objective function
        /// </summary>
        /// <param name="x"> The function at x </param>
        /// <returns> A double </returns>
        public override double Value(double x)
        {
            // Ties the barrier to alpha, B0 = K e^(-alpha T), so the adjusted strike K / annuity
            // in AmericanAsBarrier equals B0.
            double B0 = K / System.Math.Exp(x * T);
            return -BlackCallable.AmericanAsBarrier(T, S0, K, r, q, sigma, isCall, B0, x);
        }
    }

    /// <summary>
    /// American Objective
    /// </summary>
    internal class AmericanObjective2D : Function
    {
        //option details
        private double T;
        private double S0;
        private double K;
        private double r;
        private double q;
        private double sigma;
        private bool isCall;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="T_"> The option expiry </param>
        /// <param name="S0_"> The spot </param>
        /// <param name="K_"> The strike </param>
        /// <param name="r_"> The continuously compounded rate </param>
        /// <param name="q_">The continuously compounded dividend yield</param>
        /// <param name="sigma_">The black vol</param>
        /// <param name="isCall_">Is it a call</param>
        public AmericanObjective2D(double T_, double S0_, double K_, double r_, double q_, double sigma_, bool isCall_)
        {
            T = T_;
            S0 = S0_;
            K = K_;
            r = r_;
            q = q_;
            sigma = sigma_;
            isCall = isCall_;
        }

        /// <summary>
        /// The objective function
        /// </summary>
        /// <param name="x"> The function at x </param>
        /// <returns> A double </returns>
        public override double Value(double[] x)
        {
            // x[0] is the barrier and x[1] is alpha; the price is negated for the minimiser.
            return -BlackCallable.AmericanAsBarrier(T, S0, K, r, q, sigma, isCall, x[0], x[1]);
        }
    }

    /// <summary>
    /// Objective for the Bermudan
    /// </summary>
    internal class BermudanObjective : Function
    {
        //option details
        private double T;
        private double K;
        private double r;
        private double q;
        private double sigma;
        private double TB;
        private bool isCall;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="T_">The option expiry </param>
        /// <param name="K_">The strike</param>
        /// <param name="r_">The continuously compounded rate</param>
        /// <param name="q_">The continuously compounded dividend yield</param>
        /// <param name="sigma_">The black vol</param>
        /// <param name="isCall_">Is it a call option</param>
        /// <param name="TB_">The barrier start - blackout period</param>

        public BermudanObjective(double T_, double K_, double r_, double q_, double sigma_, bool isCall_, double TB_)
        {
            T = T_;
            K = K_;
            r = r_;
            q = q_;
            sigma = sigma_;
            isCall = isCall_;
            TB = TB_;
        }

        /// <summary>
        /// The objective function
        /// </summary>
        /// <param name="x">The function at x</param>
        /// <returns>A double</returns>
        public override double Value(double x)
        {
            // x is the spot at TB; the root is where exercising at TB and holding to T are worth
            // the same.
            double intrinsic_value = System.Math.Max(isCall?x-K:K-x, 0);
            double deltaT = T - TB;
            // Continuation value: the forward from TB to T and the total deviation over the
            // remaining T - TB.
            double bs = BlackFormula.Price(x * System.Math.Exp((r - q) * deltaT), K, sigma * System.Math.Sqrt(deltaT), isCall);
            return intrinsic_value - System.Math.Exp(-r * deltaT) * (bs);
        }
    }
}
