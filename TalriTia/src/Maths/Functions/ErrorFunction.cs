/*
 * Evaluates erf by piecewise rational approximations on |x|, with a sign choice per branch. The
 * ranges are: below 0.84375; below 1.25; from 1.25 up to 6, split at 2.857...; and 6 or more,
 * which saturates to ±1. Complementary is 1 - Get, and Inverse goes through
 * NormalFunction.CumulativeInverse.
 */
using System;
using TalriTia.Maths;

namespace TalriTia.Maths.Functions
{
    public class ErrorFunction
    {
        /// <summary>
        /// Coefficient groups: efx and efx8 for tiny |x|, pp/qq below 0.84375, pa/qa below 1.25,
        /// ra/sa and rb/sb for the two tail ranges.
        /// </summary>
        private const double efx8 = 1.0270333367641007;
        private const double efx  = 0.1283791670955126;

        private const double pp0 = 0.12837916709551256;
        private const double pp1 = -0.3250421072470015;
        private const double pp2 = -0.02848174957559851;
        private const double pp3 = -0.005770270296489442;
        private const double pp4 = -2.3763016656650163e-05;

        private const double qq1 = 0.39791722395915535;
        private const double qq2 = 0.0650222499887673;
        private const double qq3 = 0.005081306281875766;
        private const double qq4 = 0.00013249473800432164;
        private const double qq5 = -3.960228278775368e-06;

        private const double pa0 = -0.0023621185607526594;
        private const double pa1 = 0.41485611868374833;
        private const double pa2 = -0.3722078760357013;
        private const double pa3 = 0.31834661990116175;
        private const double pa4 = -0.11089469428239668;
        private const double pa5 = 0.035478304325618236;
        private const double pa6 = -0.002166375594868791;

        private const double qa1 = 0.10642088040084423;
        private const double qa2 = 0.540397917702171;
        private const double qa3 = 0.07182865441419627;
        private const double qa4 = 0.12617121980876164;
        private const double qa5 = 0.01363708391202905;
        private const double qa6 = 0.011984499846799107;

        private const double ra0 = -0.009864944034847148;
        private const double ra1 = -0.6938585727071818;
        private const double ra2 = -10.558626225323291;
        private const double ra3 = -62.375332450326006;
        private const double ra4 = -162.39666946257347;
        private const double ra5 = -184.60509290671104;
        private const double ra6 = -81.2874355063066;
        private const double ra7 = -9.814329344169145;

        private const double sa1 = 19.651271667439257;
        private const double sa2 = 137.65775414351904;
        private const double sa3 = 434.56587747522923;
        private const double sa4 = 645.3872717332679;
        private const double sa5 = 429.00814002756783;
        private const double sa6 = 108.63500554177944;
        private const double sa7 = 6.570249770319282;
        private const double sa8 = -0.0604244152148581;

        private const double rb0 = -0.0098649429247001;
        private const double rb1 = -0.799283237680523;
        private const double rb2 = -17.757954917754752;
        private const double rb3 = -160.63638485582192;
        private const double rb4 = -637.5664433683896;
        private const double rb5 = -1025.0951316110772;
        private const double rb6 = -483.5191916086514;

        private const double sb1 = 30.33806074348246;
        private const double sb2 = 325.7925129965739;
        private const double sb3 = 1536.729586084437;
        private const double sb4 = 3199.8582195085955;
        private const double sb5 = 2553.0504064331644;
        private const double sb6 = 474.52854120695537;
        private const double sb7 = -22.44095244658582;

        // Rational minimax approximation for the error function. 
        public static double Get(double x)
        {
            // Infinite x returns +1 or -1 according to its sign.
            if (double.IsInfinity(x))
                if (double.IsNaN(x))
                    return x;
                else
                    return 0.0 < x ? 1.0 : -1.0;

            double erfL;

            double absX = Math.Abs(x);

            if (absX < 0.84375)
            {
                // For tiny |x| the polynomial terms in x² are negligible, so only a linear term in
                // x is returned.
                if (absX < 3.7252902984e-09)
                {
                    if (absX < double.Epsilon)
                        return 0.125 * (8.0 * x + efx8 * x);
                    else
                        return x + efx * x;
                }
                else
                {
                    // Rational function r/s in z = x², so erf = x + x·r/s is odd in x without a
                    // sign branch.
                    double z = x * x;
                    double r = pp0 + z * (pp1 + z * (pp2 + z * (pp3 + z * pp4)));
                    double s = 1.0 + z * (qq1 + z * (qq2 + z * (qq3 + z * (qq4 + z * (qq5)))));
                    double y = r / s;
                    return x + x * y;
                }
            }

            double a;
            double P, Q;

            if (absX < 1.25)
            {
                // Near |x| = 1 the fit is in a = |x| - 1 and adds P/Q to a fixed offset, then
                // takes the sign of x; x = ±1 gives a = 0 and P/Q = pa0.
                a = absX - 1.0;
               
                P = pa0 + a * (pa1 + a * (pa2 + a * (pa3 + a * (pa4 + a * (pa5 + a * pa6)))));
                Q = 1.0 + a * (qa1 + a * (qa2 + a * (qa3 + a * (qa4 + a * (qa5 + a * qa6)))));

                if (x >= 0.0)
                    erfL = 0.8450629115104675 + P/ Q;
                else
                    erfL = -0.8450629115104675 - P/ Q;
            }
            else if (absX >= 6.0)
            {
                // From |x| = 6 on, erf equals ±1 at double precision.
                if (x >= 0.0)
                    erfL = 1.0;
                else
                    erfL = -1.0;
            }
            else
            {
                // Tail fits are in s = 1/x², with one coefficient set below 2.857... and another
                // above.
                double s = 1.0 / (absX * absX);

                if (absX < 2.85714285714285)
                {
                    P = ra0 + s * (ra1 + s * (ra2 + s * (ra3 + s * (ra4 + s * (ra5 + s * (ra6 + s * ra7))))));
                    Q = 1.0 + s * (sa1 + s * (sa2 + s * (sa3 + s * (sa4 + s * (sa5 + s * (sa6 + s * (sa7 + s * sa8)))))));
                }
                else
                {
                    P = rb0 + s * (rb1 + s * (rb2 + s * (rb3 + s * (rb4 + s * (rb5 + s * rb6)))));
                    Q = 1.0 + s * (sb1 + s * (sb2 + s * (sb3 + s * (sb4 + s * (sb5 + s * (sb6 +s * sb7))))));
                }

                // z/|x| approximates erfc(|x|), so the result is 1 - z/|x| for x ≥ 0 and z/|x| - 1
                // for negative x.
                double z = Math.Exp(-x * x - 0.5625 + (P / Q));

                if ( x>= 0.0)
                    erfL = 1.0 - z / absX;
                else
                    erfL = z /absX - 1.0;
            }
            return erfL;
        }

        public static double Complementary(double x)
        {
            // For example x = 0 gives 1 and x ≥ 6 gives 0.
            return 1.0 - Get(x);
        }

        public static double Inverse(double y)
        {
            // Maps y in (-1, 1) to the probability (1+y)/2, inverts the standard normal there and
            // scales by Constant.C_SQRT1_2; y = 0 gives 0.
            return Constant.C_SQRT1_2 * NormalFunction.CumulativeInverse(0.5 * (1.0 + y));
        } 
    }
}
