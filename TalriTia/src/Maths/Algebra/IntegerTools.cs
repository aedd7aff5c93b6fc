using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// Class for common algorithms comcerning integer manipulation  .The ffs function was added
    /// to copy the algorithm within FTS, specifically FTorusConstruct.cpp
    /// </summary>
    public class IntegerTools
    {
        /// <summary>
        /// Returns the index of the first significant digit  + 1  in an integer
        /// in binary form
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public static int ffs(uint i) 
        {
            // Binary search for the lowest set bit. Each test that finds the low half empty shifts
            // it away and adds its width. The last 2-bit window then holds 1, 2 or 3. Starting b
            // at 2 and subtracting the low bit gives the 1-based position. Example: 8 (1000b)
            // shifts once by 2, leaving a = 2 and b = 4. Zero returns 0.
            var a = i;
            uint b;
            if (a == 0) 
              b = 0;
            else 
            {
               b = 2;
               if ((a & 0xFFFF) == 0) 
               { 
                  a >>= 16;
                  b += 16;
               }
               if ((a & 0xFF) ==0) 
               { 
                  a >>= 8;
                  b += 8;
               }
               if ((a & 0xF) == 0) 
               { 
                  a >>= 4;
                  b += 4;
               }
               if ((a & 0x3) == 0) 
               { 
                  a >>= 2;
                  b += 2;
               }
               b -= a & 1;
            }
            return (int)b;
        }

        /// <summary>
        /// Bits are added least significant first, and the list is cleared before use. Example: 6
        /// gives [0, 1, 1]. Zero gives [0], because the do-while runs once.
        /// </summary>
        public static void IntToBinary(int dec, List<int> binary)
        {
            if (dec < 0)
                throw new Exception("Negative integer not allowed in conversion from int to binary");

            // keep dividing the remainder to get the binary rep
            binary.Clear();
            int remainder;
            do
            {
                remainder = dec % 2;
                dec /= 2; ;
                binary.Add(remainder);
            } while (dec > 0);
        }

        /// <summary>
        /// Returns true if the input integer is a power of 2
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static bool IsPowerOfTwo(uint x)
        {
            // Zero fails the x > 1 test at once and returns false. One counts as 2^0 and returns
            // true.
            while (x % 2 == 0 && x > 1)
                x /= 2;

            return x == 1;
        }

        /// <summary>
        /// Returns the highest power of two that is lower than an input integer
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static uint HighestPowerOfTwo(uint x)
        {
            // Returns the largest power of two not above x. A power of two returns itself: 8 gives
            // 8 and 10 gives 8. Both 0 and 1 give 1.
            uint highestPower = 1;

            while (x > 1)
            {
                x /= 2;
                highestPower *= 2;
            }

            return highestPower;
        }

        static double[] factorialFunction = new double[]{1.0, 1.0, 2.0, 6.0, 24.0, 120.0, 720.0, 5040.0, 40320.0, 362880.0,
3628800.0, 39916800.0, 479001600.0};


        /// <summary>
        /// An approximation of the factorial function
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static double Factorial(int n)
        {
            if (n < 0)
                throw new Exception("Factorial does not exist for negative numbers");

            // The table is exact for 0..12. Larger n uses Stirling's series, sqrt(2*pi*n) * n^n *
            // e^-n * (1 + 1/(12n) + 1/(288n^2)), so the result is only approximate. Large n
            // overflows to positive infinity.
            if (n <= 12)
                return IntegerTools.factorialFunction[n];


            double x = n;
            double m = Constant.C_SQRT2PI * System.Math.Sqrt(x) * System.Math.Exp(x * System.Math.Log(x) - x);

            var RLOG2 = 0.0833333333333333;
            var RLOG3 = 0.0034722222222222;
            double b = m * (1.0 + RLOG2 / x + RLOG3 / Math.Pow(x, 2.0));

            return b;

        }

        /// <summary>
        /// Returns the discrete probability of a poisson process with a particular mean
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static double PoissonCoefficient(double mean, int n)
        {
            // Any negative n returns the same value as n = 0.
            if (n < 0)
                return System.Math.Exp(-mean);

            double[] factorialFunction = new double[]{1.0, 1.0, 2.0, 6.0, 24.0, 120.0, 720.0, 5040.0, 40320.0, 362880.0,
                3628800.0, 39916800.0, 479001600.0};
            if (n <= 12)
                return System.Math.Exp(-mean) * System.Math.Pow(mean, (double)n) / factorialFunction[n];


            double x = n;
            // For n > 12 this computes the reciprocal, n! * e^mean / mean^n, with Stirling's
            // series. It works in log form, so n! and mean^n are never formed separately and
            // cannot overflow on their own.
            double d = Constant.C_SQRT2PI * System.Math.Sqrt(x) * System.Math.Exp(x * System.Math.Log(x / mean) - x + mean);

            var RLOG2 = 0.0833333333333333;
            var RLOG3 = 0.0034722222222222;

            d = d * (1.0 + RLOG2 / x + RLOG3 / Math.Pow(x, 2.0));

            return 1.0 / d;

        }


    }
}
