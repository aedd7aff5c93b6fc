/*
 * Computes the standard normal CDF and its inverse. Cumulative goes through ErrorFunction.Get, and
 * recomputes results of 1.0e-15 or less from an asymptotic tail series. CumulativeInverse starts
 * from rational approximations: tables a and b in the centre, c and d in the tails. It then
 * applies one Halley correction that calls Cumulative.
 */
using System;
using TalriTia.Maths;

namespace TalriTia.Maths.Functions
{
    public class NormalFunction
    {
        private static double[] a = {-3.969683028665376e+01, 2.209460984245205e+02, -2.759285104469687e+02, 1.383577518672690e+02, -3.066479806614716e+01, 2.506628277459239e+00 };

        private static double[] b = {-5.447609879822406e+01, 1.615858368580409e+02, -1.556989798598866e+02, 6.680131188771972e+01, -1.328068155288572e+01 };

        private static double[] c = {-.007784894002430293, -.3223964580411365e+00, -2.400758277161838, -2.549732539343734, 4.374664141464968, 2.938163982698783};
 
        private  static double[] d = { 0.007784695709041462, 0.3224671290700398, 2.445134137142996, 3.754408661907416 };

        // Cumulative Standard Normal function.  
        // Algorithm from  'Asymptotic Series' Handbook of Mathematical Functions, M. Abramowitz, I.A. Stegun, National Bureau of Standards, Applied Mathematics Series 28. 
        public static double Cumulative(double z)
        {
            // Φ(z) = ½·(1 + erf(z·C_SQRT1_2)).
            double x = 0.5 * (1.0 + ErrorFunction.Get(z * Constant.C_SQRT1_2));

            double tol = 1.0e-15;

            // Far in the left tail erf loses relative precision, so x is rebuilt from sum = 1 -
            // 1/z² + 3/z⁴ - 15/z⁶ + …; for k = 1 the term is 1/z² - 3/z⁴.
            if (x <= tol)
            {
                double sum = 1.0;
                double z2 = z * z;
                double k = 1.0;
                double pwr = 1.0;
                double term = Double.MaxValue;

                double oldTerm;

                // The series is asymptotic and eventually diverges, so the loop stops once a term
                // stops shrinking or drops below tol relative to the sum.
                do
                {
                    oldTerm = term;

                    double  g =  (4.0 * k - 3.0) / z2;
                    double  f = g * ((4.0 * k - 1.0) / z2);

                    term = pwr * (g - f);
                    sum -= term;

                    pwr *= f;
                    ++k;
                    term = Math.Abs(term);

                } while (oldTerm > term && term >= Math.Abs(sum * tol));

                // Multiplies by exp(-z²/2)/z with a negative constant; z is negative here, so x
                // comes out positive.
                x = -0.3989422804014327028092011 * Math.Exp(-0.5 * z * z) / z * sum;
            }
            return x;
        }

        //  Cumulative inverse standard normal function.
        //  For GSL gsl_cdf_ugaussian_Pinv
        //  Input y must be bet 0 < y < 1 (upper and lower limits may be excluded).
        //  Estimate x, K, such that 1/sqrt(2PI) * Integral(-inf -> x) { exp( -x^2/2) dx = y }
        public static double CumulativeInverse(double y)
        {
            // Inputs within 1.0e-13 of 0 or 1 return double.MinValue or double.MaxValue instead of
            // an infinite value.
            if (y.EqualTo(0.0, 1.0e-13)) return double.MinValue;
            if (y.EqualTo(1.0, 1.0e-13)) return double.MaxValue;

            if (y < 0.0 || y > 1.0) throw new Exception("0 < y || y < 1 in Normal cumulative inverse");

            double u, z;

            // Rational approximations.
            if (y < 0.02425)
            {
                // Lower tail below 0.02425 is fitted in u = sqrt(-2·ln y).
                u = Math.Sqrt(-2.0 * Math.Log(y));
                z = (((((c[0] * u + c[1]) * u + c[2]) * u + c[3]) * u + c[4]) * u + c[5]) / ((((d[0] * u + d[1]) * u + d[2]) * u + d[3]) * u + 1.0);
            }
            else if (y <= 0.97575)
            {
                // Central fit is a rational function of (y - 0.5)² times (y - 0.5), so y = 0.5
                // gives z = 0.
                z = y - 0.5;

                u = z * z;
                z = (((((a[0] * u + a[1]) * u + a[2]) * u + a[3]) * u + a[4]) * u + a[5]) * z / (((((b[0] * u + b[1]) * u + b[2]) * u + b[3]) * u + b[4]) * u + 1.0);
            }
            else
            {
                // Upper tail reuses the lower-tail fit on 1 - y with the sign flipped.
                u = Math.Sqrt(-2.0 * Math.Log(1.0 - y));
                z =  -(((((c[0] * u + c[1]) * u + c[2]) * u + c[3]) * u + c[4]) * u + c[5]) / ((((d[0] * u + d[1]) * u + d[2]) * u + d[3]) * u + 1.0);
            }

            // Improved by refining with Halley's method.
            u = Cumulative(z) - y;

            // Scaling the CDF error by a factor growing as exp(z²/2) turns it into a step in z;
            // the 1 + 0.5·z·u denominator adds the second-order Halley term.
            u *= 2.5066282746310007 * Math.Exp(0.5 * z * z);

            return z - u / (1.0 + 0.5 * z * u);
        }
    }
}
