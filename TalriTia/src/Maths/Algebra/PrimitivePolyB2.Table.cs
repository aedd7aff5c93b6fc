using System;
using System.Collections.Generic;

namespace TalriTia.Maths.Algebra
{
    public partial class PrimitivePolyB2
    {
        /// <summary>
        /// Entry d - 1 holds every primitive polynomial modulo 2 of degree d, for d = 1 to
        /// N_MAX_DEGREE (PPMT_MAX_DIM in all), in increasing order, and ends in -1. The polynomial
        /// x^d + a(1) x^(d-1) + ... + a(d-1) x + 1 is held as the bits a(1) ... a(d-1), a(1) the
        /// highest: the leading and trailing terms are left out, as in PrimitivePolyB2Alt.
        /// </summary>
        public static long[][] PrimitivePolynomials = FindPrimitivePolynomials();

        private static long[][] FindPrimitivePolynomials()
        {
            long[][] table = new long[N_MAX_DEGREE][];
            for (int degree = 1; degree <= N_MAX_DEGREE; degree++)
            {
                long order = (1L << degree) - 1;
                List<long> primeFactors = PrimeFactors(order);
                List<long> row = new List<long>();
                for (long middle = 0; middle < (1L << (degree - 1)); middle++)
                {
                    long polynomial = (1L << degree) | (middle << 1) | 1L;
                    if (IsPrimitive(polynomial, degree, order, primeFactors))
                        row.Add(middle);
                }
                row.Add(-1);
                table[degree - 1] = row.ToArray();
            }
            return table;
        }

        /// <summary>
        /// A polynomial of degree d is primitive when x has order exactly 2^d - 1 modulo it:
        /// x^(2^d) = x, and x^((2^d - 1) / q) is not 1 for any prime q dividing 2^d - 1.
        /// </summary>
        private static bool IsPrimitive(long polynomial, int degree, long order, List<long> primeFactors)
        {
            long x = Reduce(2L, polynomial, degree);
            long power = x;
            for (int i = 0; i < degree; i++)
                power = MultiplyModulo(power, power, polynomial, degree);
            if (power != x)
                return false;
            foreach (long q in primeFactors)
                if (PowerModulo(x, order / q, polynomial, degree) == 1L)
                    return false;
            return true;
        }

        private static long Reduce(long a, long polynomial, int degree)
        {
            return ((a >> degree) & 1L) != 0 ? a ^ polynomial : a;
        }

        // Product of a and b (both of degree below d) over GF(2), modulo the polynomial.
        private static long MultiplyModulo(long a, long b, long polynomial, int degree)
        {
            long product = 0;
            while (b != 0)
            {
                if ((b & 1L) != 0)
                    product ^= a;
                b >>= 1;
                a = Reduce(a << 1, polynomial, degree);
            }
            return product;
        }

        private static long PowerModulo(long a, long exponent, long polynomial, int degree)
        {
            long result = 1L;
            while (exponent != 0)
            {
                if ((exponent & 1L) != 0)
                    result = MultiplyModulo(result, a, polynomial, degree);
                a = MultiplyModulo(a, a, polynomial, degree);
                exponent >>= 1;
            }
            return result;
        }

        private static List<long> PrimeFactors(long n)
        {
            List<long> factors = new List<long>();
            for (long p = 2; p * p <= n; p++)
            {
                if (n % p != 0)
                    continue;
                factors.Add(p);
                while (n % p == 0)
                    n /= p;
            }
            if (n > 1)
                factors.Add(n);
            return factors;
        }
    }
}
