/*
 * Numeric constants shared by the maths code.
 */
namespace TalriTia.Maths
{
    public static class Constant
    {
        public const double MACHINE_EPSILON = 1e-15;
        /// <summary>
        /// MACHINE_MAX equals the largest finite double, and MACHINE_MIN is its negative, not the
        /// smallest positive value.
        /// </summary>
        public const double MACHINE_MAX = 1.7976931348623157e+308;
        public const double MACHINE_MIN = -1.7976931348623157e+308;
        public const double EPSILON = 1e-08;
        public const double TIME_EPSILON = 1e-08;
        /// <summary>
        /// Both C_SQRT_2 and C_SQRT1_2 hold 1/√2, not √2, which is C_SQRT2.
        /// </summary>
        public const double C_SQRT_2 = 0.7071067811865476;
        public const double C_SQRT1_2 = 0.7071067811865476;
        public const double C_1_SQRTPI = 0.5641895835477563;
        public const double C_SQRT2 = 1.4142135623730951;
        public const double C_SQRTPI = 1.772453850905516;
        public const double C_PI = 3.141592653589793;
        public const double C_SQRT2PI = 2.50662827459518;
        public const double C_2_SQRTPI = 1.1283791670955126;
        /// <summary>
        /// Equals 2^−32.
        /// </summary>
        public const double k_2powneg32 = 2.3283064365387e-10;
    }
}
