using System;

namespace TalriTia.Maths.Functions
{
    public class ChebyshevPolynomials
    {
        // Chebyshev polynomials f (x) = Sum (-> m-1 = 0) c [ k ] T [ k ] (x) - 0.5 * c [ 0 ] 
        // T [ k ] = cos ( k acos ( a ) ) 
        // a = (2 x - a - b) / (b - a) = -1 
        public static double Chebyshev( double a, double b, double[] c, int m, double x)
        {
            double d = 0.0;
            double dd = 0.0;

            if ((x - a) * (x - b) > 0.0)
                throw new Exception("x not in range in Chebyshev routine");

            double y;

            double y2 = 2.0 * (y = (2.0 * x - a - b) / (b - a));

            for (int i = m - 1; i > 0; --i)
            {
                double sv = d;
                d = y2 * d - dd + c[i];
                dd = sv;
            }
            return y * d - dd + 0.5 * c[0];
        }
    }
}
