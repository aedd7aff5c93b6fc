using System;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Solvers;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Undiscounted Black-76 price, vega, implied volatility, and floored or capped linear payoffs.
    /// </summary>
    public class BlackFormula
    {
        /// <summary>
        /// Total standard deviations below this are treated as zero, giving intrinsic value or zero
        /// vega.
        /// </summary>
        private const double stDevThreshold = 0.0000001;

        // Vega is the first derivative dV/dsigma (V=Option Price)
        public static double Vega(double F, double K, double sigma, double t)
        {
            // F and K must be positive for the log.
            double logRatio = Math.Log(F / K);
            double sqrtExpiry = Math.Sqrt(t);
            double stdDev = sigma * sqrtExpiry;

            // stDev = 0.0 handled by the limiting case Vega at ATM = 0.0
            if (Math.Abs(stdDev) < stDevThreshold)
            {
                // With no variance the price is flat in sigma, so vega is zero whatever the
                // moneyness.
                return 0.0;
            }
            else
            {
                // F * sqrt(t) * phi(d1). Example: F = K = 100, sigma = 0.2, t = 1 gives d1 = 0.1
                // and vega about 39.70.
                return F * sqrtExpiry * Math.Exp(-0.5*Math.Pow(d(logRatio,stdDev,1),2) ) / Maths.Constant.C_SQRT2PI;
            }
        }

        /// <summary>
        /// stDev is the total deviation sigma * sqrt(t), not the volatility. Example: F = K = 100
        /// and stDev = 0.2 give a call of about 7.97.
        /// </summary>
        public static double Price(double F, double K, double stDev, bool isCall)
        {
            // N(X) is a standard normal distribution cumulative distribution function N(0, 1) distribution
            // Price of a Call (w = 1) or Put (w = -1) with forward F, strike K, standard deviation sigma and maturity t
            //                            w F N (w d1) - w K N (w d2)
            // where d1 = d(sigma, F, K, t, 1)
            // and   d2 = d(sigma, F, K, t, -1)
            bool sgn = isCall ? true : false;
            double w = sgn ? 1.0 : -1.0;

            // Zero variance leaves intrinsic value.
            if (Math.Abs(stDev) < stDevThreshold)
            {
                return Math.Max(w * (F - K), 0.0);
            }
            else {

                double logRatio = Math.Log(F / K);
                return w * (F * NormalFunction.Cumulative(w * d(logRatio, stDev, 1)) - K * NormalFunction.Cumulative(w * d(logRatio, stDev, -1)));
            }
        }
        /// <summary>
        /// Zero counts as positive.
        /// </summary>
        private static double Sign(double x)
        {
            return x < 0 ? -1.0 : 1.0;
        }
        // This implementation is particular to an unsigned stDev parameter. A signed stDev parameter is also relevant in 1 <= dType <= 2 yet
        // implies more cases of computation of the d-function d+ and d-
        private static double d(double logRatio, double stDev, int dType)
        {
            if (dType != -1 && dType != 1)
            {
                throw new Exception("Undefined type in Black d-function");
            }

            // Limiting case. Fails to compute norm cdf of infinite argument anyway.
            if (Math.Abs(stDev) < stDevThreshold)
            {
                // Returns +/-MaxValue so N(d) evaluates to 0 or 1. A zero logRatio maps to
                // +MaxValue.
                return Sign(logRatio) * Sign(stDev) * double.MaxValue;
            }
            else
            {
                // dType = 1 gives d1, and dType = -1 gives d2.
                return logRatio / stDev + 0.5 * dType * stDev;
            }
        }

        /// <summary>
        /// Searches sigma in [x1, x2] so that Price equals premium. The volatility, not stDev, is
        /// the unknown.
        /// </summary>
        public static double ImpliedVolatility(double premium, double forward, double strike, double maturity, bool isCall, double x1 = 0.0, double x2 = 10.0,
                                               int max_iter = 1000000, double tol = 1.0e-7)
        {

            // BlackFunction turns a trial volatility into a price using sqrt(maturity).
            Function func = new BlackFunction(forward, strike, maturity, isCall);
            ZBrent zbrent = new ZBrent(x1, x2, max_iter, tol);
            double impliedVol;
            try
            {
                impliedVol = zbrent.Solve(func, premium);
            }
            // Add extra detail to exception and re-throw
            catch (Exception e)
            {
                string message = e.Message;
                // The solver's message is kept in the new exception text.
                throw new Exception("Black Implied Volatility root search could not find a solution: " + message);
            }
            return impliedVol;
        }

        /// <summary>
        /// Payoff gearing * F + margin clamped by optional bounds. A floor or cap string that
        /// double.TryParse rejects counts as no bound.
        /// </summary>
        public static double PowerOption(double F, double stDev, double gearing, double margin, string floor, string cap)
        {
            double optionPayoff = 0.0, eps = 1e-6;

            double floorLowerBound;
            double capUpperBound;

            bool isFloorParsed = Double.TryParse(floor, out floorLowerBound);
            bool isCapParsed = Double.TryParse(cap, out capUpperBound);

            // Case simple

            if (isCapParsed == false && isFloorParsed == false)
            {
                // Without bounds the value is the forward of the linear payoff.
                optionPayoff = gearing * F + margin;
            }
            // Case cap
            else if (isCapParsed == true && isFloorParsed == false)
            {
                // min(gF + m, cap) = cap - max(cap - gF - m, 0). The subtracted part is |gearing|
                // options on F struck at (cap - margin) / gearing.
                double optionFloor = 0.0;

                if (DoubleExtension.EqualTo(gearing, 0.0, eps))
                {
                    // With zero gearing the payoff is deterministic: cap - max(cap - margin, 0).
                    optionFloor = Math.Max(capUpperBound - margin, 0.0);
                }
                else
                {
                    // Example: cap = 0.05, gearing = 2, margin = 0.01 gives a put struck at 0.02,
                    // times 2.
                    double premiumObj = (capUpperBound - margin) / gearing;                               

                    if (gearing > eps)
                    {
                        // A put with a negative strike on a positive forward is worth zero.
                        optionFloor = premiumObj >= 0.0 ? Price(F, premiumObj, stDev, false) : 0.0;
                    }
                    else
                    {
                        // Negative gearing turns the cap into a call. With a negative strike that
                        // call is its forward, F - K.
                        optionFloor = premiumObj >= 0.0 ? Price(F, premiumObj, stDev, true) : F - premiumObj;
                    }
                    optionFloor *= Math.Abs(gearing);
                }

                optionPayoff = capUpperBound - optionFloor;
            }
            // Case floor
            else if (isCapParsed == false && isFloorParsed == true)
            {
                // max(gF + m, floor) = floor + max(gF + m - floor, 0). Positive gearing gives a
                // call, negative gearing a put.
                double optionCap = 0.0;

                if (DoubleExtension.EqualTo(gearing, 0.0, eps))
                {
                    optionCap = Math.Max(margin - floorLowerBound, 0.0);
                }
                else
                {
                    double premiumObj = (floorLowerBound - margin) / gearing;                       

                    if (gearing > eps)
                    {
                        optionCap = premiumObj >= 0.0 ? Price(F, premiumObj, stDev, true) : F - premiumObj;
                    }
                    else
                    {
                        optionCap = premiumObj >= 0.0 ? Price(F, premiumObj, stDev, false) : 0.0;
                    }
                    optionCap *= Math.Abs(gearing);
                }

                optionPayoff = floorLowerBound + optionCap ;
            }
            // Case generic Floored & Capped
            else
            {
                // Both bounds parsed, so the numeric overload prices the collar.
                optionPayoff = BlackFormula.PowerOption(F, stDev, gearing, margin, floorLowerBound, capUpperBound); 
            }
            return optionPayoff;
        }

        /// <summary>
        /// Prices floor + gearing * (option at floor - option at cap). Strikes are (bound - margin)
        /// / gearing.
        /// </summary>
        public static double PowerOption(double F, double stDev, double gearing, double margin, double floor, double cap)
        {
            double optionPayoff = 0.0, eps = 1e-6;

            double optionFloorPayoff;
            double optionCapPayoff;

            if (!(floor < cap))
            {
                // A floor equal to the cap also lands here, so floor = cap = 0.03 returns 0.03.
                optionPayoff = cap;                       // Signal 'error'
            }
            else
            {
                // It is possible that flatFixing = gearing * forward + margin is outside of ('floorRate', 'capRate')
                // An example is forward = 3, gearing = 0.2, margin = 0.0 and floor = 0.9, cap = 0.5 . Then
                // flatFixing = 3 * 0.2 + 0.0 = 0.6, floorLowerBound = 0.9 - 0.0 = 0.9 and cap = 0.5 - 0.0 = 0.5 and
                // flatFixing > cap .
                // The possibilities are:
                // floor and cap > flatFixing
                // floor and cap = flatFixing
                // floor > flatFixing > cap
                // floor and cap < flatFixing

                // 1) gearing == 0.0
                if (DoubleExtension.EqualTo(gearing, 0.0, eps))
                {
                    // flatFixing = gearing * forward + margin reduces to margin 

                    if (floor - margin >= 0.0)
                    {
                        optionFloorPayoff = 0.0;
                    }
                    else
                    {
                        optionFloorPayoff = DoubleExtension.EqualTo(floor - margin, 0.0, eps) ? 0.0 : -(floor - margin);
                    }
                    if (cap - margin >= 0.0)
                    {
                        optionCapPayoff = 0.0;
                    }
                    else
                    {
                        optionCapPayoff = DoubleExtension.EqualTo(cap - margin, 0.0, eps) ? 0.0 : -(cap - margin);
                    }

                    optionPayoff = optionFloorPayoff - optionCapPayoff;

                }
                else  //2) gearing != 0.0
                {
                    double premiumObj;

                    // Onetouch embedded 
                    if (gearing > eps)
                    {
                        // A negative strike makes the call its forward, F - K. Example with zero
                        // stDev: F = 0.03, gearing 1, margin 0, floor 0.01, cap 0.05 gives 0.01 +
                        // (0.02 - 0) = 0.03.
                        premiumObj = (floor - margin) / gearing;
                        optionFloorPayoff = (floor - margin) >= 0.0? Price(F, premiumObj, stDev, true) : F - premiumObj;

                        premiumObj = (cap - margin) / gearing;
                        optionCapPayoff = (cap - margin) >= 0.0 ? Price(F, premiumObj, stDev, true) :  F - premiumObj;

                        // Payoff is multiplied by gearing
                        optionPayoff = gearing * (optionFloorPayoff - optionCapPayoff);
                    }
                    else // Experimental: reverse onetouch embedded
                    {
                        // With negative gearing the bounds become puts. A bound at or above margin
                        // gives a strike <= 0, whose put is worth zero.
                        premiumObj = (floor - margin) / gearing;
                        optionFloorPayoff = (floor - margin) >= 0.0 ? 0.0 : Price(F, premiumObj, stDev, false);

                        premiumObj = (cap - margin) / gearing;
                        optionCapPayoff = (cap - margin) >= 0.0 ? 0.0 : Price(F, premiumObj, stDev, false);

                        // -gearing is |gearing| here.
                        optionPayoff = -gearing * (optionFloorPayoff - optionCapPayoff);
                    }
                }

                // Compound options into power option
                optionPayoff = optionPayoff + floor;
            }
            return optionPayoff;          
        }
    }

    /// <summary>
    /// Black price as a function of volatility, the target for the implied volatility root search.
    /// </summary>
    internal class BlackFunction : Maths.Functions.Function
    {
        private double fwd;
        private double strike;
        private double maturity;
        private bool optionType;

        public BlackFunction(double fwd_, double strike_, double maturity_, bool optionType_)
        {
            fwd = fwd_;
            strike = strike_;
            maturity = maturity_;
            optionType = optionType_;
        }

        public override double Value(double x)
        {
            return BlackFormula.Price(fwd, strike, x * Math.Sqrt(maturity), optionType);
        }
    }

}
