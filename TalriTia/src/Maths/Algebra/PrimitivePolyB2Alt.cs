namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// A class to delivering  primitive polynomials for degrees larger than 32 and up to 53. 
    /// That's all that we need for executing a parallel Mersenne Twister.
    /// </summary>
    /// <remarks>That said, these polynomials are only in the range, more or less all values
    /// will be a degree that is a primitve polynomial.</remarks>
    public class PrimitivePolyB2Alt
    {
        /// <summary>
        /// The Maximum Degree of a primive polymial that is available
        /// </summary>
        public const uint maxAltDegree = 52;

        /// <summary>
        /// All data is static, so an instance carries no state of its own.
        /// </summary>
        public PrimitivePolyB2Alt() { }


        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 1, with no coefficients
        /// </summary>
        private static long[] AltPrimitivePolynomialDegree01 = new long[] { 0, -1 };// { 1(X0)1 }

        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 2, with no coefficients
        /// </summary>
        private static long[] AltPrimitivePolynomialDegree02 = new long[] { 1, -1 };// { 2, 0(X0)1 }

        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 3, with no coefficients
        /// </summary>
        private static long[] AltPrimitivePolynomialDegree03 = new long[] { 1, 2, -1 }; // { 3, 0(X1)2, 1 }

        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 4, with no coefficients
        /// </summary>
        private static long[] AltPrimitivePolynomialDegree04 = new long[] { 1, 4, -1 };  // { 4, 0(X1)4, 1 }

        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 5, with no coefficients
        /// </summary>
        private static long[] AltPrimitivePolynomialDegree05 = new long[] { 2, 13, 7, 14, 11, 4, -1 }; //{  5, 4(X1)27, 11, 14(X2)7, 13, 0 }

        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 6, with no coefficients
        /// </summary>
        /// <remarks>Original From Matsumoto=Nishimura (1996) p. 5 {  6, 56(X1)55, 19, 25(X2)19, 22, 13, 0} </remarks>
        private static long[] AltPrimitivePolynomialDegree06 = new long[] { 1, 16, 13, 22, 19, 25, -1 }; // { 6, 7(X1)16, 13, 22, 19, 25, 1 }

        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 7, with no coefficients
        /// </summary>
        private static long[] AltPrimitivePolynomialDegree07 = new long[] { 1, 32, 4, 8, 7, 56, 14, 28, 19, 50, 21, 42, 31, 62, 37, 41, 55, 59, -1 };  // { 7, 52(X1)17, 15, 21, 14, 31, 41, 44, 35, 49, 47, 37, 6, 45, 55, 22, 10, 18, 0 }

        /// <summary>
        /// The Coefficient of a prmitive polynomial of degree 8, with no coefficients
        /// </summary>
        private static long[] AltPrimitivePolynomialDegree08 = new long[] { 14, 56, 21, 22, 38, 47, 49, 50, 52, 67, 70, 84, 97, 103, 115, 122, -1 }; // { 8, 80(X1)85, 57, 93, 59, 30, 118, 123, 109, 120, 33, 26, 101, 113, 53, 35, 39, 0 }

        /// <summary>
        /// Entry d - 1 holds the row for degree d, so degree 1 is at index 0. Rows differ in length
        /// and each ends in -1, the only negative value in any row. A reader should stop at that
        /// value and not assume a fixed row width.
        /// </summary>
        public static long[][] AltPrimitivePolynomials = new long[][] { AltPrimitivePolynomialDegree01, AltPrimitivePolynomialDegree02, AltPrimitivePolynomialDegree03, AltPrimitivePolynomialDegree04, AltPrimitivePolynomialDegree05, AltPrimitivePolynomialDegree06, AltPrimitivePolynomialDegree07, AltPrimitivePolynomialDegree08 };

    }
}
