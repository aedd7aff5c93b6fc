/*
 * Produces pseudo-random 32-bit integers by adding three generators: a linear congruential step on
 * x, a three-shift xorshift on y, and a multiply-with-carry on z with carry c. Initialize sets
 * fixed starting constants and then discards numDisregard draws. NextReal scales the integer sum
 * by DD.
 */
namespace TalriTia.Maths.RandomSequences
{
    public class JKiss : PseudoRandomSequence
    {
        // uses default initializers if no seed is given
        // period is 2^124
        const uint x0 = 123456789;
        const uint y0 = 362436000;
        const uint z0 = 521288629;
        const uint c0 = 7654321;

        int numDisregard;
        uint x;
        uint y;
        uint z;
        uint c;

        const double DD = 2.3283064365386963e-10;
        const uint y1 = 987654321;
        const uint z1 = 43219876;
        const uint c1 = 6543217;

        public JKiss(int dimension_, int numDisregard_ = 1000000)
    : base(dimension_)
        {
            numDisregard = numDisregard_;
            Initialize();
        }
        public override void Initialize()
        {
            // define default initialization
            x = x0;
            y = y1;
            z = z1;
            c = c1;

            // disregard the initial numbers of the sequence
            Skip(numDisregard);
        }

        public override double NextReal()
        {
            return NextInt() * DD;
        }
        public override uint NextInt()
        {
            x = 314527869 * x + 1234567;
            y = y ^ (y << 5);
            y = y ^ (y >> 7);
            y = y ^ (y << 22);
            // The product and the carry are formed in 64 bits. The high half becomes the next
            // carry and the low half becomes the next z.
            ulong t = 4294584393 * (ulong)z + (ulong)c;
            c = (uint)(t >> 32);
            z = (uint)t;
            uint rc = x + y + z;
            return rc;
        }
    }
}
