/*
 * Computes the regularized incomplete beta function and the complete beta function through
 * GammaFunction.Log. Incomplete uses the symmetry I_x(a,b) = 1 - I_{1-x}(b,a). This means
 * ContinuedFraction, evaluated by the modified Lentz method, only runs where its x argument is
 * below (a+1)/(a+b+2) for its own a and b.
 */
using System;

namespace TalriTia.Maths.Functions
{
    public class BetaFunction
    {
        // Beta Incomplete.
        public static double Incomplete(double x, double a, double b, double accuracy = 1.0e-16, int maxIter = 100)
        {
            if (a <= 0.0) throw new Exception("a must be greater than zero in incomplete Beta function");
            if (b <= 0.0) throw new Exception("b must be greater than zero in incomplete Beta function");

            // The endpoints return exact values; NaN and any x outside [0, 1] fail the next check.
            if (x == 0.0) return 0.0;
            if (x == 1.0) return 1.0;

            if (!(x > 0.0) || !(x < 1.0)) throw new Exception("x must be in [0,1] in incomplete Beta function");

            // factor = x^a·(1-x)^b / B(a,b), computed in logs to avoid overflow of the gamma
            // values.
            double factor = Math.Exp(GammaFunction.Log(a + b) - GammaFunction.Log(a) - GammaFunction.Log(b) + a * Math.Log(x) + b * Math.Log(1.0 - x));

            // Example a = 2, b = 3: threshold 3/7 ≈ 0.43, so x = 0.3 uses the fraction directly
            // and x = 0.6 returns 1 minus the fraction at 0.4 with a and b swapped.
            if (x < (a + 1.0) / (a + b + 2.0))
                return factor * ContinuedFraction(x, a, b, accuracy, maxIter)/ a;
            else
                return 1.0 - factor * ContinuedFraction(1.0 - x, b, a, accuracy, maxIter)/ b;
        }

        // Beta Continued Fraction
        public static double ContinuedFraction(double x, double a, double b, double accuracy = 1.0e-16, int maxIter= 100)
        {
            double q1 = a + b;
            double q2 = a + 1.0;
            double q3 = a - 1.0;
            double c = 1.0;
            double d = 1.0 - q1 * x / q2;

            double fpmin = 1.0e-15;

            if (Math.Abs(d) < fpmin) d = fpmin;

            d = 1.0 / d;

            double h = d;

            // Each pass applies one even and one odd term; fpmin keeps d and c away from zero, and
            // convergence is tested on the last factor only.
            for (int i = 1; i <= maxIter; i++)
            {
                int m2 = 2 * i;
                double numerator = i * (b - i) * x/((q3 + m2) * (a + m2));

                d = 1.0 + numerator * d;
                if (Math.Abs(d) < fpmin) d = fpmin;

                c = 1.0 + numerator / c;
                if (Math.Abs(c) < fpmin) c = fpmin;

                d = 1.0 / d;
                h *= d * c;

                numerator  = - (a + i) * (q1 + i) * x / ((a + m2) * (q2 + m2));

                d = 1.0 + numerator * d;
                if (Math.Abs(d) < fpmin) d = fpmin;

                c = 1.0 + numerator / c;
                if (Math.Abs(c) < fpmin) c = fpmin;

                d = 1.0 / d;

                double factor = d * c;
                h *= (d * c);

                if (Math.Abs(factor - 1.0) < accuracy)
                    return h;
            }
            throw new Exception("a or b too big, or maxIter too small in Beta continued fraction");
        }

        // Beta function.
        public static  double Function(double a, double b)
        {
            // B(a,b) = exp(lnΓ(a) + lnΓ(b) - lnΓ(a+b)).
            return Math.Exp(GammaFunction.Log(a) + GammaFunction.Log(b) - GammaFunction.Log(a + b));
        }
    }
}
