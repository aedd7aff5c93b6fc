/*
 * Provides log-gamma and the regularized lower incomplete gamma P(a, x). Log sums a six-term
 * series over the cof table, with exact shortcuts at 1 and 0.5. GammaP uses GammaSer when x < a +
 * 1. Otherwise it returns 1 minus GammaCf's continued fraction. Both are normalised by exp(-x +
 * a·ln x - Log(a)).
 */
using System;

namespace TalriTia.Maths.Functions
{
    public class GammaFunction
    {
        private const double FPMIN = 1.0e-30;

        private static double[] cof = { 76.18009172947146e0, -86.50532032941678e0,  24.01409824083091, -1.231739572450155, 1.208650973866179e-3, -5.395239384953e-06 };

        // Log Gamma function, x > 0.0 
        public static double Log(double x)
        {
            double lg;

            // Inputs matching 1 or 0.5 under EqualTo (tolerance argument 1.0e-13) return exact
            // values, lnΓ(1) = 0 and lnΓ(0.5) = ½·ln π.
            if (x.EqualTo(1.0,1.0e-13))
                lg = 0.0;
            else if (x.EqualTo(0.5,1.0e-13))
                lg = 0.5 * Math.Log(Math.PI); 
            else
            {
                double tx;

                double bx = tx = x;
                double temp = x + 5.5;

                temp -= (x + 0.5) * Math.Log(temp);

                double ser = 1.000000000190015;

                // Pre-increment makes term i equal to cof[i]/(x + i + 1).
                for (int i = 0; i < 6; ++i)  ser += cof[i] / ++bx;
                
                lg = -temp + Math.Log(2.5066282746310007 * ser / tx);
            }
            return lg;
        }

        // Incomplete Gamma function.
        public static double GammaP(double a, double x)
        {
            if (x < 0.0 || a <= 0.0) throw new Exception("Invalid arguments in gammap function");

            // For example a = 3 takes the series at x = 2 and the continued fraction at x = 5.
            if (x < (a + 1.0))
            {
                GammaSer(out double gamma, a, x, out double gln);
                return gamma;
            }
            GammaCf(out double gammcf, a, x, out double gln1);
            return 1.0 - gammcf;
        }

        // Series representation of Incomplete Gamma function.
        private static void GammaSer(out double gamser, double a, double x, out double gln)
        {   
            const int ITMAX = 100;

            gln = Log(a);

            // x = 0 gives P = 0; negative x is already rejected by GammaP.
            if (x <= 0.0)
            {
                if (x < 0.0) throw new Exception("x < 0 in GammaSer function");
                gamser = 0.0;
                return;
            }

            double ap = a;
            double sum = 1.0 / a;
            double del = sum;
            for (int i = 0; i < ITMAX; ++i)
            {
                ++ap;
                del *= (x / ap);
                sum += del;

                // Stops when a term falls below 1.0e-15 of the sum; after 100 terms without that
                // it throws.
                if (Math.Abs(del) < Math.Abs(sum) * 1.0e-15)
                {
                    gamser = sum * Math.Exp(-x + a * Math.Log(x) - (gln));
                    return;
                }
            }
            throw new Exception("a too large, ITMAX too small in GammaSer function");
        }

        // Continued fraction representation of Incomplete Gamma function.
        private static void GammaCf(out double gammcf, double a, double x, out double gln)
        {
            int ITMAX = 100;

            gln = Log(a);

            double b = x + 1.0 - a;
            // Lentz start: c = 1/FPMIN stands in for an infinite first value; FPMIN guards below
            // keep d and c nonzero.
            double c = 1.0 / FPMIN;
            double d = 1.0 / b;
            double h = d ;

            int i;
            for (i = 1; i <= ITMAX; ++i)
            {
                double an = -i * (i - a);
                b += 2.0;
                d = an * d + b;
                if (Math.Abs(d) < FPMIN) d = FPMIN;

                c = b + an / c;
                if (Math.Abs(c) < FPMIN) c = FPMIN;

                d = 1.0 / d;

                double del = d * c;
                h *= del;
                if (Math.Abs(del - 1.0) <= 1.0e-15)
                    break;
            }

            // i exceeds ITMAX only when the loop ran out without breaking.
            if (i > ITMAX) throw new Exception("a too large, ITMAX too small in GammaCf");

            gammcf = Math.Exp(-x + a * Math.Log(x) - (gln)) * h;
        }
    }
}
