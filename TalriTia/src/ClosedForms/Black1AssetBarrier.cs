using TalriTia.Maths.Distributions;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Black one asset barrier options
    /// </summary>
    public class Black1AssetBarrier
    {
        /// <summary>
        /// Black formula for a one-time European barrier option
        /// This is Briys et al (1998)
        /// Text book: Reiner and Rubinstein 4.8(3)
        /// </summary>
        /// <param name="F1">The first forward</param>
        /// <param name="B">The barrier</param>
        /// <param name="stDev1">The stdev of the first asset</param>
        /// <param name="F2">The underlying forward</param>
        /// <param name="K">The strike</param>
        /// <param name="stDev2">The stdev of the underlying asset</param>
        /// <param name="isUp">True if it's an upper barrier</param>
        /// <param name="isIn">True if it's an in option</param>
        /// <param name="isCall">True if it's a call, false otherwise</param>
        /// <returns>The price</returns>
        public static double OneTime(double F1, double B, double stDev1, double F2, double K, double stDev2, bool isUp, bool isIn, bool isCall)
        {
            //test the second standard deviation
            if (DoubleExtension.EqualTo(stDev2, 0, 1e-13))
            {
                // b and the deviation ratio both divide by stDev2, so a zero value is refused
                // here.
                throw new System.Exception("Second standard deviation should be strictly positive in Black one-time barrier");
            }

            //test a potential negative quantity
            if (F1 < 0 || B < 0 || stDev1 < 0 || F2 < 0 || K < 0 || stDev2 < 0)
            {
                throw new System.Exception("Negative quantity not accepted in Black one-time barrier");
            }

            //if it is a down option
            if (!isUp)
            {
                // At a single observation date, ending below the barrier is the complement of
                // ending above it. So a down-in is priced as the up-out, and a down-out as the
                // up-in. The call passes isUp = true, so this recurses only once.
                return OneTime(F1, B, stDev1, F2, K, stDev2, true, !isIn, isCall);
            }

            //some useful inputs
            double stDevRatio = stDev1 / stDev2;
            // The result is in forward terms and undiscounted; callers apply the discount factor.
            // b and a are the strike's cash and asset normal arguments at the second date; b1 and
            // a1 are the barrier's at the first date. Example: F2 = 100, K = 100 and stDev2 = 0.2
            // give m2 = ln 100 - 0.02, b = -0.1 and a = 0.1.
            double m1 = System.Math.Log(F1) - 0.5 * stDev1 * stDev1;
            double m2 = System.Math.Log(F2) - 0.5 * stDev2 * stDev2;
            double a, b;
            b = -(System.Math.Log(K) - m2) / stDev2;
            a = b + stDev2;
            double a1, b1;
            b1 = -(System.Math.Log(B) - m1) / stDev1;
            a1 = b1 + stDev1;

            //normal distributions
            var n = new NormalDistribution();
            // For one asset seen at two dates with one vol, stDev1/stDev2 equals sqrt(t1/t2), the
            // correlation of the two log-levels. For example, vol 0.2, t1 = 0.25 and t2 = 1 give
            // 0.1 / 0.2 = 0.5. A ratio above 1 cannot be such a correlation.
            var n2d = new NormalDistribution2D(stDevRatio);

            //payoff
            double payoff = 0;

            if (isCall & isIn)
            {
                // Up-in call: the first level ends above B and the second above K, each leg under
                // its own measure.
                payoff = F2 * n2d.Cumulative(a1, a) - K * n2d.Cumulative(b1, b);
            }
            else if (!isCall & isIn)
            {
                // Up-in put: the probability of ending below K, less that of being below both B
                // and K, leaves above B and below K.
                payoff = K * (n.Cumulative(-b) - n2d.Cumulative(-b1, -b)) - F2 * (n.Cumulative(-a) - n2d.Cumulative(-a1, -a));
            }
            else if (isCall && !isIn)
            {
                // Up-out call: below B at the first date and above K at the second, written as
                // marginal lower tail minus joint lower tail.
                payoff = F2 * (n.Cumulative(-a1) - n2d.Cumulative(-a1, -a)) - K * (n.Cumulative(-b1) - n2d.Cumulative(-b1, -b));
            }
            else
            {
                // Up-out put: below B at the first date and below K at the second.
                payoff = K * n2d.Cumulative(-b1, -b) - F2 * n2d.Cumulative(-a1, -a);
            }
            return payoff;
        }

        /// <summary>
        /// Black formula for European continuous barrier option, Barrier being a function of spot
        /// </summary>
        /// <param name="T">The option expiry</param>
        /// <param name="S0">The spot</param>
        /// <param name="B">The barrier</param>
        /// <param name="K">The strike</param>
        /// <param name="r">The rate, annualised, continuously compounded</param>
        /// <param name="q">The dividend yield, annualised, continuously compounded</param>
        /// <param name="sigma">The blakc vol</param>
        /// <param name="isUp">True if it's an upper barrier</param>
        /// <param name="isIn">True if it's an in option</param>
        /// <param name="isCall">True if it's a call, false otherwise</param>
        /// <returns>The price</returns>
        public static double Continuous(double T, double S0, double B, double K, double r, double q, double sigma, bool isUp, bool isIn, bool isCall)
        {
            // This is the log growth over T, not a level; F below is the forward.
            double forward = (r - q) * T;
            double F = S0 * System.Math.Exp(forward);
            double sigmaSqrt = sigma * System.Math.Sqrt(T);
            bool isZeroOption = false;
            double priceOut = 0;

            // Spot, barrier and strike within 1e-10 of each other are treated as equal, so a spot
            // on the barrier counts as already touched.
            double eps = 1e-10;
            //if the option is in default
            if (isUp & isCall)
            {
                // An up-and-out call is worth nothing if the barrier is at or below spot, since it
                // is already out. It is also worth nothing if the barrier is at or below the
                // strike, since any payoff above K needs a crossing of B.
                if (B < S0 || DoubleExtension.EqualTo(B, S0, eps) || (S0 < B && (B < K || DoubleExtension.EqualTo(B, K, eps))))
                {
                    isZeroOption = true;
                }
            }
            else if (isUp && !isCall)
            {
                // An up-and-out put is worthless only once the barrier is at or below spot.
                if (B < S0 || DoubleExtension.EqualTo(B, S0, eps))
                {
                    isZeroOption = true;
                }
            }
            else if (!isUp & isCall)
            {
                // A down-and-out call is worthless once spot is at or below the barrier.
                if (S0 < B || DoubleExtension.EqualTo(B, S0, eps))
                {
                    isZeroOption = true;
                }

            }
            else
            {
                // A down-and-out put mirrors the up call: it is already out, or the strike is at
                // or below the barrier so any payoff needs a crossing.
                if (S0 < B || DoubleExtension.EqualTo(B, S0, eps) || (B < S0 && (K < B || DoubleExtension.EqualTo(B, K, eps))))
                {
                    isZeroOption = true;
                }
            }

            //if it is a default option
            if (isZeroOption)
            {
                // A zero out price makes the in option below equal to the full vanilla.
                priceOut = 0;
            }
            else
            {
                //some useful inputs
                double HS = B / S0;
                double x = System.Math.Log(HS);
                double y = System.Math.Log(HS * B / K);
                double z = System.Math.Log(S0 / K);
                int phi = isCall ? 1 : -1;
                // Reflection exponent: the cash leg uses HS^(lambda - 1) and the asset leg
                // HS^(lambda + 1). Example: r = 0.05, q = 0.01 and sigma = 0.2 give lambda = 2.
                double lambda = 2 * (r - q) / sigma / sigma;

                // This equals ((r - q) - sigma^2/2) T / (sigma sqrt(T)). With the values above and
                // T = 1, mu = 0.2 - 0.1 = 0.1.
                double mu = forward / sigmaSqrt - 0.5 * sigmaSqrt;

                double downward = 0;
                double upward = 0;
                NormalDistribution n = new NormalDistribution();

                //first norm cum
                double d1 = z / sigmaSqrt + mu;
                // Reflected argument: y = ln(B^2 / (S0 K)) replaces ln(S0/K).
                double d2 = y / sigmaSqrt + mu;
                double pow = System.Math.Pow(HS, lambda - 1);

                //second norm cum
                double ncumd1 = n.Cumulative(phi * d1);

                //third norm cum
                double ncumd2;

                // Up calls and down puts reach here only with both spot and strike on the same
                // side of the barrier. They need the barrier-level terms as well as the reflected
                // strike term.
                if ((!isUp && !isCall) || (isUp & isCall))
                {
                    downward = -x / sigmaSqrt + mu;
                    upward = x / sigmaSqrt + mu;
                    ncumd2 = pow * phi * (n.Cumulative(d2) - n.Cumulative(upward)) + n.Cumulative(phi * downward);
                }
                else if ((isCall && K < B) || (!isCall && K > B))
                {
                    // Down calls and up puts with the strike beyond the barrier pay only
                    // through the barrier-level terms.
                    downward = -x / sigmaSqrt + mu;
                    upward = x / sigmaSqrt + mu;
                    ncumd1 = n.Cumulative(phi * downward);
                    ncumd2 = pow * n.Cumulative(phi * upward);
                }
                else
                {
                    ncumd2 = pow * n.Cumulative(phi * d2);
                }

                // The exact text "Invalid probability" is matched in
                // BlackCallable.AmericanAsBarrier, which turns it into a very negative price.
                // Every throw of this message must keep the wording identical.
                if (ncumd2 < 0 || ncumd2 > 1)
                {
                    throw new System.Exception("Invalid probability");
                }

                // ncumd1 now holds the cash-measure probability of finishing in the money without
                // a knock-out.
                ncumd1 -= ncumd2;

                //testing for validity
                if (ncumd1 < 0 || ncumd1 > 1)
                {
                    throw new System.Exception("Invalid probability");
                }


                //update the 1st norm cum input
                d1 += sigmaSqrt;
                // Together with d1 above, this shifts the arguments by sigma*sqrt(T) from the cash
                // measure to the asset measure. The reflection power switches to lambda + 1.
                d2 += sigmaSqrt;
                pow = System.Math.Pow(HS, lambda + 1);

                // update 2nd norm cum probability
                double ncumd2B = n.Cumulative(phi * d1);

                //update 3rd norm
                if ((!isUp && !isCall) || (isUp & isCall))
                {
                    downward += sigmaSqrt;
                    upward += sigmaSqrt;

                    ncumd2 = pow * phi * (n.Cumulative(d2) - n.Cumulative(upward)) + n.Cumulative(phi * downward);

                }
                else if ((isCall && K < B) || (!isCall && K > B))
                {
                    downward += sigmaSqrt;
                    upward += sigmaSqrt;
                    ncumd2B = n.Cumulative(phi * downward);
                    ncumd2 = pow * n.Cumulative(phi * upward);
                }
                else
                {
                    ncumd2 = pow * n.Cumulative(phi * d2);
                }

                if (ncumd2 < 0 || ncumd2 > 1)
                {
                    throw new System.Exception("Invalid probability");
                }

                // ncumd2B now holds the asset-measure probability of finishing in the money
                // without a knock-out.
                ncumd2B -= ncumd2;

                //testing for validity
                if (ncumd2B < 0 || ncumd2B > 1)
                {
                    throw new System.Exception("Invalid probability");
                }

                //price out
                priceOut = phi * (F * ncumd2B - K * ncumd1);
            }

            //calculate price in
            double notional = System.Math.Exp(-r * T);

            //return price in if in or price out if out
            if (!isIn)
            {
                // The out price was built from undiscounted probabilities; it is discounted
                // exactly once here.
                return notional * priceOut;
            }
            else
            {
                // In-out parity: knock-in = vanilla - knock-out, both on the forward F and total
                // deviation sigma*sqrt(T).
                return notional * (BlackFormula.Price(F, K, sigmaSqrt, isCall) - priceOut);
            }
        }


        /// <summary>
        /// Black formula for European touch option, Barrier being a function of spot
        /// </summary>
        /// <param name="T">The option expiry</param>
        /// <param name="S0">The spot</param>
        /// <param name="B">The barrier</param>
        /// <param name="R">The rebate</param>
        /// <param name="r">The rate, annualised, continuously compounded</param>
        /// <param name="q">The dividend yield, annualised, continuously compounded</param>
        /// <param name="sigma">The blakc vol</param>
        /// <param name="upAndTouch">True if it's an upper barrier</param>
        /// <param name="paidAtHit">True if the rebate is paid at hit, false if paid at expiry</param>
        /// <returns>The price</returns>
        public static double FirstTouch(double T, double S0, double B, double R, double r, double q, double sigma, bool upAndTouch,  bool paidAtHit)
        {
            double eps = 1e-10;


            // A zero spot would make B / S0 infinite.
            if (DoubleExtension.EqualTo(S0, 0, eps))
            {
                throw new System.Exception("Spot is 0 in Black first-touch");
            }


            //calculate the paid
            double paid = paidAtHit ? 0 : 1;


            //first check whether the barrier is not already touched
            if ((upAndTouch && (S0 > B || DoubleExtension.EqualTo(S0, B, eps))) || (!upAndTouch && (S0 < B || DoubleExtension.EqualTo(S0, B, eps))))
            {
                // Already touched: the rebate R is due now when paid at hit (paid = 0), and is
                // discounted from T when paid at expiry (paid = 1).
                return R * System.Math.Exp(-paid * r * T);
            }

            //some useful inputs   
            double HS = B / S0;
            double x = System.Math.Log(HS);
            double sigmaSqrt = sigma * System.Math.Sqrt(T);
            // This is the log drift per unit vol, ((r - q) - sigma^2/2) / sigma. Multiplied by
            // sqrt(T), it becomes the drift in deviation units.
            double muu = (r - q) / sigma - 0.5 * sigma;
            NormalDistribution n = new NormalDistribution();
            double phi = upAndTouch ? 1 : -1;


            //important to make the difference between 
            // Pay at expiry and pay at hit calc to to the following

            double notional;//first part of the calc
            double probHit;

            //second part of the formula
            double d1, d2, power;

            if (!paidAtHit)
            {
                // this is for the paid at expiry
                notional = System.Math.Exp(-r * T);

                // Example: r = 0.05, q = 0.01 and sigma = 0.2 give muu = 0.2 - 0.1 = 0.1.
                d1 = x / sigmaSqrt + muu * System.Math.Sqrt(T);
                d2 = -x / sigmaSqrt + muu * System.Math.Sqrt(T);
                double lambda = 2 * (r - q) / sigma / sigma;
               
                power = System.Math.Pow(HS, lambda - 1);
                // This is the probability of touching B before T; phi flips both tails between an
                // upper and a lower barrier.
                probHit = power * n.Cumulative(-phi * d1) + n.Cumulative(phi * d2);
            }
            else
            {
                //paid at hit
                double lambda = muu * muu + 2 * r;

                // The radicand muu^2 + 2r can only go negative when r is negative enough.
                if (lambda < 0)
                {
                    throw new System.Exception("Invalid probability");
                }
                else
                {
                    lambda = System.Math.Sqrt(lambda);
                }


                // muu and lambda each carry a factor sigma relative to the usual exponents, and
                // dividing by sigma restores them. This factor is pulled out of both hitting terms
                // to value the rebate at the hitting time.
                notional = System.Math.Pow(HS, (muu - lambda) / sigma);


                d1 = x / sigmaSqrt + lambda * System.Math.Sqrt(T);
                d2 = -x / sigmaSqrt + lambda * System.Math.Sqrt(T);


                // Continuing the example, lambda = sqrt(0.01 + 0.1) ≈ 0.332, so the exponent
                // 2*lambda/sigma ≈ 3.32.
                power = System.Math.Pow(HS, 2 * lambda / sigma);
                
                probHit = power * n.Cumulative(-phi * d1) + n.Cumulative(phi * d2);
            }

            // Both branches must land in [0, 1]; this message is the one AmericanAsBarrier
            // catches.
            if (probHit < 0 || probHit > 1)
            {
                throw new System.Exception("Invalid probability");
            }

            return R * notional * probHit;
        }


        /// <summary>
        /// Black formula continuous double barrier option
        /// </summary>
        /// <param name="T">The option expiry</param>
        /// <param name="S0">The spot</param>
        /// <param name="K">The strike</param>
        /// <param name="UB">The upper barrier</param>
        /// <param name="DB">The lower barrier</param>
        /// <param name="r">The continuously compounded rate</param>
        /// <param name="q">The continuously compounded dividend yield</param>
        /// <param name="sigma">The black vol</param>
        /// <param name="isCall">True if it's a call, false otherwise</param>
        /// <param name="upIn">True if it's an up and in option</param>
        /// <param name="downIn">True if it's an down and in option</param>
        /// <param name="type">Type A or B</param>
        /// <param name="sumLimit">Sum limit of the series</param>
        /// <returns></returns>
        static public double ContinuousDouble(double T, double S0, double K, double UB, double DB
            , double r, double q, double sigma, bool isCall, bool upIn, bool downIn, string type, int sumLimit)
        {


            double eps = 1e-10;
            // UB must exceed DB by more than eps; the series uses logs and powers of UB/DB.
            if (UB < DB || DoubleExtension.EqualTo(UB, DB, eps))
            {
                throw new System.Exception("Wrong input: High barrier not higher than low barrier");
            }

            
            // With exactly one "in" side, type B prices the option knocked in by either barrier,
            // then subtracts the single-barrier knock-in on the opposite barrier. The type string
            // is compared exactly, so any other value with one "in" side ends at the throw below.
            if ((upIn != downIn) && type == "B")
            {
                //type B
                double price_B = ContinuousDouble(T, S0, K, UB, DB, r, q, sigma, isCall, true, true, type, sumLimit);
                
                if (downIn)
                {
                    return price_B - Continuous(T, S0, UB, K, r, q, sigma, true, true, isCall);
                }
                else
                {
                    return price_B - Continuous(T, S0, DB, K, r, q, sigma, false, true, isCall);
                }
            }
            else if ((upIn != downIn) && type == "A")
            {
                //type A
                return ContinuousDoubleTypeA(T, S0, K, UB, DB, r, q, sigma, isCall, upIn, downIn, sumLimit);
            }


            //some useful variables
            double b = r - q;
            double volVol = sigma * System.Math.Sqrt(T);
            double annuity = System.Math.Exp(-r * T);


            double priceOut = 0;
            // The out price is zero when spot is on or outside the corridor. It is also zero when
            // a call's strike is at or above UB, or a put's is at or below DB, since the payoff
            // then lies outside the corridor.
            if (S0 > UB || DoubleExtension.EqualTo(S0, UB, eps) || S0 < DB || DoubleExtension.EqualTo(S0, DB, eps)
                || (isCall && (K > UB || DoubleExtension.EqualTo(K, UB, eps)))
                || (!isCall && (K < DB || DoubleExtension.EqualTo(K, DB, eps))))
            {
                priceOut = 0;
            }
            else
            {
                //some more variables
                double sigmaSquare = sigma * sigma;
                double mu = (b - 0.5 * sigmaSquare) * T;
                // Exponent of the image terms; with r - q = 0.04 and sigma = 0.2 it is 1.
                double lambda = 2 * b / sigmaSquare - 1;


                // cumulative normal variables
                double d1, d2, d1B, d2B, d1p, d2p, d1Bp, d2Bp;


                // discount = exp(-q T) multiplies the asset legs, and annuity = exp(-r T)
                // multiplies the cash legs.
                double discount = System.Math.Exp(-q * T);

                NormalDistribution n = new NormalDistribution();

                {

                    double power;

                    // This is a truncated image series of 2*sumLimit + 1 terms; each term reflects
                    // the spot across the corridor by (UB/DB)^(2i). sumLimit = 0 keeps only the i
                    // = 0 term.
                    for (int i = -sumLimit; i <= sumLimit; i++)
                    {

                        power = System.Math.Pow(UB / DB, 2 * i);

                        if (isCall)
                        {
                            // A strike below DB cannot bind inside the corridor, so DB is the
                            // lower payoff limit, while the cash amount is still K.
                            if (K < DB)
                            {
                                double xx = System.Math.Log(S0 / DB * power);
                                d1 = (xx + mu) / volVol;
                                d1p = d1 + volVol;
                                d2 = (-xx + mu) / volVol;
                                d2p = d2 + volVol;

                            }
                            else
                            {
                                d1 = (System.Math.Log(S0 / K * power) + mu) / volVol;
                                d1p = d1 + volVol;
                                d2 = (System.Math.Log(DB * DB / S0 / K / power) + mu) / volVol;
                                d2p = d2 + volVol;
                            }

                            d1B = (System.Math.Log(S0 / UB * power) + mu) / volVol;
                            d1Bp = d1B + volVol;
                            d2B = (System.Math.Log(DB * DB / S0 / UB / power) + mu) / volVol;
                            d2Bp = d2B + volVol;


                            double tempA = discount * S0 * power * n.Cumulative(d1p) - annuity * K * n.Cumulative(d1);
                            double tempB = discount * S0 * power * n.Cumulative(d1Bp) - annuity * K * n.Cumulative(d1B);
                            double tempAp = discount * DB * DB / S0 / power * n.Cumulative(d2p) - annuity * K * n.Cumulative(d2);
                            double tempBp = discount * DB * DB / S0 / power * n.Cumulative(d2Bp) - annuity * K * n.Cumulative(d2B);

                            // Each term is the payoff between its lower limit and UB on the direct
                            // path, minus the reflected path weighted by ((DB/UB)^i DB /
                            // S0)^lambda.
                            priceOut += System.Math.Pow(UB / DB, lambda * i) * (tempA - tempB)
                                - System.Math.Pow(System.Math.Pow(DB / UB, i) * DB / S0, lambda) * (tempAp - tempBp);
                        }
                        else //put
                        {
                            // For a put the roles swap: a strike above UB is capped at UB as the
                            // upper payoff limit.
                            if (K > UB)
                            {
                                d1B = (System.Math.Log(S0 / UB * power) + mu) / volVol;
                                d1Bp = d1B + volVol;
                                d2B = (System.Math.Log(DB * DB / S0 / UB / power) + mu) / volVol;
                                d2Bp = d2B + volVol;

                            }
                            else
                            {
                                d1B = (System.Math.Log(S0 / K * power) + mu) / volVol;
                                d1Bp = d1B + volVol;
                                d2B = (System.Math.Log(DB * DB / S0 / K / power) + mu) / volVol;
                                d2Bp = d2B + volVol;
                            }

                            d1 = (System.Math.Log(S0 / DB * power) + mu) / volVol;
                            d1p = d1 + volVol;
                            d2 = (System.Math.Log(DB / S0 / power) + mu) / volVol;
                            d2p = d2 + volVol;

                            double tempA = -discount * S0 * power * n.Cumulative(-d1p) + annuity * K * n.Cumulative(-d1);
                            double tempB = -discount * S0 * power * n.Cumulative(-d1Bp) + annuity * K * n.Cumulative(-d1B);
                            double tempAp = -discount * DB * DB / S0 / power * n.Cumulative(-d2p) + annuity * K * n.Cumulative(-d2);
                            double tempBp = -discount * DB * DB / S0 / power * n.Cumulative(-d2Bp) + annuity * K * n.Cumulative(-d2B);

                            priceOut += System.Math.Pow(UB / DB, lambda * i) * (-tempA + tempB) - System.Math.Pow(System.Math.Pow(DB / UB, i) * DB / S0, lambda) * (-tempAp + tempBp);

                        }
                    }
                }
            }

            //price out is done - which one should we return ?
            if (!upIn && !downIn)
            {
                return priceOut;
            }
            // we return the in price when both barriers are in
            else if (upIn & downIn)
            {
                // Knock-in by either barrier equals vanilla minus the double knock-out; b*T builds
                // the forward.
                return annuity * BlackFormula.Price(S0 * System.Math.Exp(b * T), K, volVol, isCall) - priceOut;
            }
            {
                // This is reached only with one "in" side and a type other than exactly "A" or
                // "B".
                throw new System.Exception("Invalid type in Black continuous double barrier");
            }
        }


        /// <summary>
        /// Black formula continuous double barrier option - Type A
        /// </summary>
        /// <param name="T">The option expiry</param>
        /// <param name="S0">The spot</param>
        /// <param name="K">The strike</param>
        /// <param name="UB">The upper barrier</param>
        /// <param name="DB">The lower barrier</param>
        /// <param name="r">The continuously compounded rate</param>
        /// <param name="q">The continuously compounded dividend yield</param>
        /// <param name="sigma">The black vol</param>
        /// <param name="isCall">True if it's a call, false otherwise</param>
        /// <param name="upIn">True if it's an up and in option</param>
        /// <param name="downIn">True if it's an down and in option</param>
        /// <param name="sumLimit">Sum limit of the series</param>
        /// <returns></returns>
        public static double ContinuousDoubleTypeA(double T, double S0, double K, double UB, double DB, double r, double q,double sigma, bool isCall, bool upIn, bool downIn, int sumLimit)
        {
            // The type A arithmetic assumes vanilla = double knock-out + up piece + down piece.
            // The loops compute the down piece for a call and the up piece for a put, and the
            // other piece is recovered at the end by subtraction.
            double eps = 1e-10;
            
            //two useful variables
            double b = r - q;
            double volVol = sigma * System.Math.Sqrt(T);

            //some more variables
            double sigmaSquare = sigma * sigma;
            double mu = (b - 0.5 * sigmaSquare) * T;
            double annuity = System.Math.Exp(-r * T);
            double discount = System.Math.Exp(-q * T);
            double lambda = 2 * b / sigmaSquare - 1;


            //cumulative normal variables
            double d1, d2, d1B, d2B, d1p, d2p, d1Bp, d2Bp;


            NormalDistribution n = new NormalDistribution();
            double price = 0;

            if (isCall)
            {
                //for calls

                {
                    //first case : the spot is inside 
                    if (S0 < DB || DoubleExtension.EqualTo(S0, DB, eps))
                    {
                        //we return the vanilla black price
                        price = annuity * BlackFormula.Price(S0 * discount / annuity, K, volVol, isCall);
                    }
                    //second case : the spot is outside 
                    else if (S0 < UB)
                    {
                        double a, b2, a1, b1;

                        double power;

                        //if the strike is inside
                        if (K < DB)
                        {
                            // Strike below DB: the full two-sided series uses DB as the lower
                            // payoff limit, followed by the one-sided strike terms below.
                            for (int i = -sumLimit; i <= sumLimit; i++)
                            {
                                power = System.Math.Pow(UB / DB, 2 * i);
                                d1 = (System.Math.Log(S0 / DB * power) + mu) / volVol;
                                d1p = d1 + volVol;

                                d2 = (System.Math.Log(DB / S0 / power) + mu) / volVol;
                                d2p = d2 + volVol;


                                a = discount * S0 * power * n.Cumulative(d1p) - annuity * K * n.Cumulative(d1);
                                b2 = discount * S0 * System.Math.Pow(DB / S0, 2) / power * n.Cumulative(d2p) - annuity * K * n.Cumulative(d2);

                                price += -System.Math.Pow(UB / DB, lambda * i) * a + System.Math.Pow(System.Math.Pow(DB / UB, i) * DB / S0, lambda) * b2;
                            }

                            for (int n2 = 0; n2 <= sumLimit; n2++)
                            {
                                power = System.Math.Pow(UB / DB, 2 * n2);
                                d1B = (System.Math.Log(S0 / K * power) + mu) / volVol;
                                d1Bp = d1B + volVol;

                                a1 = discount * S0 * power * n.Cumulative(d1Bp) - annuity * K * n.Cumulative(d1B);
                                price += System.Math.Pow(UB / DB, lambda * n2) * a1;


                            }


                            // i runs from -sumLimit to -1, so Pow(DB/UB, 2i) equals (UB/DB)^(-2i),
                            // a factor above 1.
                            for (int i = -sumLimit; i <= -1; i++)
                            {
                                power = System.Math.Pow(DB / UB, 2 * i);
                                d2B = (System.Math.Log(DB * DB / S0 / K * power) + mu) / volVol;
                                d2Bp = d2B + volVol;


                                b1 = discount * S0 * System.Math.Pow(DB / S0, 2) * power * n.Cumulative(d2Bp) - annuity * K * n.Cumulative(d2B);
                                price += -System.Math.Pow(System.Math.Pow(DB / UB, i) * DB / S0, lambda) * b1;
                            }
                        }
                        else
                        {
                            //if the strike is outside
                            for (int i = -sumLimit; i <= -1; i++)
                            {
                                power = System.Math.Pow(UB / DB, 2 * i);
                                d1B = (System.Math.Log(S0 / K * power) + mu) / volVol;
                                d1Bp = d1B + volVol;

                                a1 = discount * S0 * power * n.Cumulative(d1Bp) - annuity * K * n.Cumulative(d1B);
                                price += -System.Math.Pow(UB / DB, lambda * i) * a1;

                            }

                            for (int i = 0; i <= sumLimit; i++)
                            {
                                power = System.Math.Pow(DB / UB, 2 * i);
                                d2B = (System.Math.Log(DB * DB / S0 / K * power) + mu) / volVol;
                                d2Bp = d2B + volVol;


                                b1 = discount * S0 * System.Math.Pow(DB / S0, 2) * System.Math.Pow(DB / UB, 2 * i) * n.Cumulative(d2Bp) - annuity * K * n.Cumulative(d2B);
                                price += System.Math.Pow(System.Math.Pow(DB / UB, i) * DB / S0, lambda) * b1;
                            }
                        }


                    }

                    //test whether it's a in option
                    if (upIn)
                    {
                        // Up piece = vanilla - double knock-out - down piece. With spot at or
                        // below DB the out price is 0 and the down piece is the vanilla, so this
                        // gives 0. With spot at or above UB nothing was added above, so this gives
                        // the full vanilla.
                        price = annuity * BlackFormula.Price(S0 * discount / annuity, K, volVol, isCall)
                            - ContinuousDouble(T, S0, K, UB, DB, r, q, sigma, isCall, false, false, "A", sumLimit) - price;
                    }
                }

            }
            else
            {
                {
                    //for puts
                    //first case : the spot is inside 
                    if (S0 > UB || DoubleExtension.EqualTo(S0, UB, eps))
                    {
                        //we return the vanilla black price
                        price = annuity * BlackFormula.Price(S0 * discount / annuity, K, volVol, isCall);
                    }
                    //second case : the spot is outside 
                    else if (S0 > DB)
                    {
                        double a, b2, a1, b1;

                        double power;

                        //for put
                        //if the strike is inside
                        if (K > UB)
                        {
                            // Strike above UB: UB becomes the upper payoff limit in the two-sided
                            // series.
                            for (int i = -sumLimit; i <= sumLimit; i++)
                            {
                                power = System.Math.Pow(DB / UB, 2 * i);
                                d1 = (System.Math.Log(S0 / UB * power) + mu) / volVol;
                                d1p = d1 + volVol;

                                d2 = (System.Math.Log(UB / S0 / power) + mu) / volVol;
                                d2p = d2 + volVol;


                                a = -discount * S0 * power * n.Cumulative(-d1p) + annuity * K * n.Cumulative(-d1);
                                b2 = -discount * S0 * System.Math.Pow(UB / S0, 2) / power * n.Cumulative(-d2p) + annuity * K * n.Cumulative(-d2);

                                price += -System.Math.Pow(DB / UB, lambda * i) * a + System.Math.Pow(System.Math.Pow(UB / DB, i) * UB / S0, lambda) * b2;
                            }

                            for (int n2 = 0; n2 <= sumLimit; n2++)
                            {
                                power = System.Math.Pow(DB / UB, 2 * n2);
                                d1B = (System.Math.Log(S0 / K * power) + mu) / volVol;
                                d1Bp = d1B + volVol;

                                a1 = -discount * S0 * power * n.Cumulative(-d1Bp) + annuity * K * n.Cumulative(-d1B);
                                price += System.Math.Pow(DB / UB, lambda * n2) * a1;
                            }


                            for (int i = -sumLimit; i <= -1; i++)
                            {
                                power = System.Math.Pow(UB / DB, 2 * i);
                                d2B = (System.Math.Log(UB * UB / S0 / K * power) + mu) / volVol;
                                d2Bp = d2B + volVol;


                                b1 = -discount * S0 * System.Math.Pow(UB / S0, 2) * power * n.Cumulative(-d2Bp) + annuity * K * n.Cumulative(-d2B);
                                price += -System.Math.Pow(System.Math.Pow(UB / DB, i) * UB / S0, lambda) * b1;
                            }
                        }
                        else
                        {
                            //if the strike is outside
                            for (int i = -sumLimit; i <= -1; i++)
                            {
                                power = System.Math.Pow(DB / UB, 2 * i);
                                d1B = (System.Math.Log(S0 / K * power) + mu) / volVol;
                                d1Bp = d1B + volVol;

                                a1 = -discount * S0 * power * n.Cumulative(-d1Bp) + annuity * K * n.Cumulative(-d1B);
                                price += -System.Math.Pow(DB / UB, lambda * i) * a1;

                            }

                            for (int i = 0; i <= sumLimit; i++)
                            {
                                power = System.Math.Pow(UB / DB, 2 * i);
                                d2B = (System.Math.Log(UB * UB / S0 / K * power) + mu) / volVol;
                                d2Bp = d2B + volVol;


                                b1 = -discount * S0 * System.Math.Pow(UB / S0, 2) * System.Math.Pow(UB / DB, 2 * i) * n.Cumulative(-d2Bp) + annuity * K * n.Cumulative(-d2B);
                                price += System.Math.Pow(System.Math.Pow(UB / DB, i) * UB / S0, lambda) * b1;
                            }
                        }


                    }
                    //test whether it's a in option
                    if (downIn)
                    {
                        // Mirror for puts: down piece = vanilla - double knock-out - up piece.
                        price = annuity * BlackFormula.Price(S0 * discount / annuity, K, volVol, isCall)
                            - ContinuousDouble(T, S0, K, UB, DB, r, q, sigma, isCall, false, false, "A", sumLimit) - price;
                    }
                }
            }

            //return price
            return price;
        }
    }
}
