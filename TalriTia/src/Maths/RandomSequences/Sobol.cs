/*
 * Generates Sobol low-discrepancy points, one 32-bit coordinate per dimension, using Gray-code
 * updates. Initialize gives every dimension after the first a primitive polynomial and a degree.
 * It seeds the leading direction numbers from the unit pattern, from the JoeKuoD5 initializer
 * table or, beyond that table, from random odd values drawn from a Mersenne Twister. It then
 * extends them to 32 numbers with the polynomial recurrence. Each draw XORs one direction number
 * into every coordinate. NextSequenceReal scales the result and, when randomize is set, adds a
 * fixed per-dimension shift and wraps. Integer and real draws advance the same state.
 */
using System;
using TalriTia.Maths.Algebra;

namespace TalriTia.Maths.RandomSequences
{
    public class Sobol : QuasiRandomSequence
    {
        // Sobol generator
        //
        // subsequence extraction as in
        // Richtmyer "The Evaluation of Definite Integrals, and a Quasi-Monte Carlo
        // Method Based on the Properties of Algebraic Numbers", LA-1342, Los Alamos
        // Scientific Laboratory, 1969

        // factor greater than 21200 exceeds the number of available
        // primitive polynomials modulo 2

        public enum Direction
        {
            Unit = 0,
            Jaeckel = 1,
            SobolLevitan = 2,
            SobolLevitanLemieux = 3,
            JoeKuoD5 = 4,
            JoeKuoD6 = 5,
            JoeKuoD7 = 6,
            Kuo = 7,
            Kuo2 = 8,
            Kuo3 = 9,
            JoeKuoD5Ext = 10,
            JoeKuoD6Ext = 11,
            JoeKuoD7Ext = 12,
            AntonovSaleev = 13,
        };

        Direction direction;
        bool randomize;
        double[] shift;
        /// <summary>
        /// Lies just below 1. Shifted values above it have it subtracted, so they wrap back near 0.
        /// </summary>
        double oneThreshold;

        // couple of constant definitions
        const int bits = 32;
        const double normalizationFactor = 2.3283064365386963E-10;

        // sequence
        uint sequenceCounter;
        bool firstDraw;                   // true iff it's the first number in sequence
        uint[] integerSequence;            // container for integer sequence

        // direction numbers
        uint[][] directionVector;          // direction numbers, v[i][j] is jth direction number in dimension i

        public Sobol(int dimension_,
                     String directionStr = "JoeKuoD5",
                     bool randomize_ = false)
        : base(dimension_)
        {
            // initialize the generator
            direction = StringToDirectionInteger(directionStr);
            randomize = randomize_;
            // Initialize reads direction and dimension, so both must be set before this call.
            Initialize();
            oneThreshold = 1.0 - 1e-11;
            // initialize scrambling if randomize is specified
            if (randomize)
            {
                // seed hardcoded to one
                MersenneTwister mt = new MersenneTwister(dimension, 1, 1000000);
                // The Mersenne Twister uses seed 1 and discards 1,000,000 draws, so every
                // randomized instance with the same dimension gets the same shift.
                mt.NextSequenceReal(out shift);
            }
        }

        public override void NextSequenceInt(out uint[] u)
        {
            u = new uint[dimension];
            nextInt32Sequence();
            // Integer draws expose the raw state without the random shift. The copy keeps callers
            // from altering the state.
            integerSequence.CopyTo(u, 0);
        }

        public override void NextSequenceReal(out double[] u)
        {
            u = new double[dimension];
            nextSequence(ref u);
            // random shift when scrambled
            if (randomize)
            {
                for (int i=0 ; i<dimension; i++ )
                {
                    double candidate = u[i] + shift[i];
                    // Example: u = 0.7 with shift 0.5 gives 1.2, which becomes about 0.2 after
                    // subtracting 1 - 1e-11.
                    if (candidate > oneThreshold)
                        candidate -= oneThreshold;
                    u[i] = candidate;                    
                }

            }

        }

        public override void Initialize()
        {
            sequenceCounter = 0;
            firstDraw = true;
            integerSequence = new uint[dimension];
            // Each dimension gets 32 direction numbers, one per bit of the output.
            directionVector = new uint[dimension][];
            for (int i = 0; i < dimension; i++)
                directionVector[i] = new UInt32[bits]; ;

            if (dimension <= 0) throw new System.Exception("Dimension must be greater than 0");
            if (dimension > 21200L) throw new System.Exception("Dimension exceeds the number"
                + " of available primitive polynomials modulo two");

            uint[] maxDegree = new UInt32[dimension];
            Int64[] pp = new Int64[dimension];

            bool selection = false;
            if (direction == Direction.Kuo || direction == Direction.Kuo2
                || direction == Direction.Kuo3 || direction == Direction.SobolLevitan
                || direction == Direction.SobolLevitanLemieux)
            {
                selection = true;
            }

            // Dimension 0 has no polynomial; its direction numbers are set directly further down.
            pp[0] = 0; maxDegree[0] = 0;
            uint curDeg = 1;
            long ctr = 1;
            long seq = 0;

            uint bound = (uint)(selection ? 52 : 0);
            // When selection is on, dimensions 1 through 51 take polynomials from the alternative
            // table.
            while (ctr < Math.Min(dimension, bound))
            {
                pp[ctr] = PrimitivePolyB2Alt.AltPrimitivePolynomials[curDeg - 1][seq];
                if (pp[ctr] == -1)
                {
                    ++curDeg; seq = 0;
                    pp[ctr] = PrimitivePolyB2Alt.AltPrimitivePolynomials[curDeg - 1][seq];
                }
                maxDegree[ctr] = curDeg; ++ctr; ++seq;
            }
            // curDeg and seq carry over from the loop above, so the main table continues at the
            // degree and position where the earlier loop stopped.
            while (ctr < dimension)
            {
                pp[ctr] = PrimitivePolyB2.PrimitivePolynomials[curDeg - 1][seq];
                // A value of -1 ends one degree's row. The code moves to the next degree and its
                // first polynomial, so degrees rise as dimensions are added.
                if (pp[ctr] == -1)
                {
                    ++curDeg; seq = 0;
                    pp[ctr] = PrimitivePolyB2.PrimitivePolynomials[curDeg - 1][seq];
                }
                maxDegree[ctr] = curDeg; ++ctr; ++seq;
            }


            for (int i = 0; i < bits; ++i)
            {
                // v_i = 2^(31-i), so dimension 0 is the binary radical inverse and its first point
                // is 2^31, which scales to 0.5.
                directionVector[0][i] = 1u << (bits - i - 1);
            }

            int nnz = 0;
            switch (direction)
            {
                case Direction.Unit:
                    // Unit sets each leading number to 1, placed at bit 32 - j; for example, j = 1
                    // gives 1u << 31.
                    nnz = dimension;
                    for (int i = 1; i < nnz; ++i)
                        for (int j = 1; j <= maxDegree[i]; ++j)
                        {
                            directionVector[i][j - 1] = 1u;
                            directionVector[i][j - 1] <<= (bits - j);
                        }
                    break;
                case Direction.JoeKuoD5:
                    // The table rows start at dimension 1, hence the +1 to count dimension 0.
                    nnz = DirectionJoeKuoD5.initializers.Length + 1;
                    for (int i = 1; i < Math.Min(dimension, nnz); ++i)
                    {
                        int j = 0;
                        // Each row is read until a 0 entry, so every row must end with one.
                        while (DirectionJoeKuoD5.initializers[i - 1][j]!= 0UL)
                        {
                            directionVector[i][j] = DirectionJoeKuoD5.initializers[i - 1][j];
                            // Shifting left by 31 - j gives initializer j the bit weight of
                            // direction number j.
                            directionVector[i][j] <<= (bits - j - 1);
                            ++j;
                        }
                    }
                    break;
            }

            // Dimensions the table does not cover get leading numbers from a one-dimensional
            // Mersenne Twister with seed s = 0, so these values are identical on every run.
            if (dimension > nnz)
            {
                int seedmt = 1;
                uint s = 0;
                MersenneTwister mt = new MersenneTwister(seedmt, s, 1000000);
                for (int i = nnz; i < dimension; ++i)
                {
                    int j = 1;
                    while (j <= maxDegree[i])
                    {
                        do
                        {
                            double rndm = mt.NextReal();
                            // rndm * 2^j truncates to an integer below 2^j. The loop redraws until
                            // the low bit is set.
                            directionVector[i][j - 1] = (uint)(rndm * (1UL << j));
                        } while ((directionVector[i][j - 1] & 1UL) == 0UL);
                        directionVector[i][j - 1] <<= (bits - j);
                        ++j;
                    }
                }
            }

            // For j >= r, v_j = (v_{j-r} >> r) ^ v_{j-r}, XORed with v_{j-k} for each k in 1..r-1
            // whose bit r-k-1 in pp[i] is set.
            for (int i = 1; i <dimension; ++i)
            {
                uint r = maxDegree[i];
                for (int j = (int)r; j < bits; ++j)
                {
                    uint val = directionVector[i][j - r] >> (int)r;
                    for (uint k = 1; k < r; ++k)
                    {
                        if ((((uint)pp[i] >> (int)(r - k - 1)) & 1UL) != 0UL)
                        {
                            val ^= directionVector[i][j - k];
                        }
                    }
                    val ^= directionVector[i][j - r];
                    directionVector[i][j] = val;
                }
            }

            // The start state is v_0 of each dimension, the point for Gray-code index 1. Because
            // firstDraw is set, the first draw returns this point unchanged.
            for (int i = 0; i < dimension; ++i)
                integerSequence[i] = directionVector[i][0];
        }

        /// <summary>
        /// Advances the counter and XORs in the direction number at the counter's lowest zero bit,
        /// which is the bit that changes between consecutive Gray codes.
        /// </summary>
        void nextInt32Sequence()
        {
            if (firstDraw)
            {
                firstDraw = false;
                return;
            }

            // we need the rightmost bit of n
            sequenceCounter++;
            if (sequenceCounter == 0) throw new System.Exception("Sobol period exceeded");// happens if n=2^32
            // Example: a counter of 3 (binary 11) gives j = 2, and a counter of 4 gives j = 0.
            uint rndmStep = sequenceCounter;
            int j = 0;
            // find the location of the rightmost zero bit
            while ((rndmStep & 1) != 0)
            {
                rndmStep >>= 1;
                j++;
            }
            for (int i = 0; i < dimension; i++)
            {
                uint temp = integerSequence[i];
                temp ^= directionVector[i][j];
                integerSequence[i] = temp;
            }
        }
        void nextSequence(ref double[] u)
        {
            nextInt32Sequence();
            for (int i = 0; i < dimension; i++) u[i] = ((double)(integerSequence[i]) * normalizationFactor);
        }

        /// <summary>
        /// Only "Unit" and "JoeKuoD5" are recognised. Any other string, including the other
        /// Direction names, throws.
        /// </summary>
        private Direction StringToDirectionInteger(String directionStr)
        {
            if (directionStr == "Unit") return (Direction.Unit);
            else if (directionStr == "JoeKuoD5") return (Direction.JoeKuoD5);
            else throw new System.Exception("Invalid Sobol Direction Integer");
        }

        // takes the Sobol sequence forward by \f$m\f$ samples
        public void Skip(uint m)
        {
            if (m != 0)
            {
                // Jumps ahead by the power of two that IntegerTools.HighestPowerOfTwo takes from
                // m, using two direction numbers per dimension. The remainder is then stepped one
                // draw at a time. Because firstDraw is set again, the first of those steps leaves
                // the jumped state unchanged.
                uint highestPower = IntegerTools.HighestPowerOfTwo(m);
                int ffsStride = IntegerTools.ffs(highestPower);
                uint[] v = new uint[bits];
                uint i = sequenceCounter + 1 + highestPower;
                for (int j = 0; j < dimension; j++)
                {
                    for (int k = 0; k < bits; k++)
                        v[k] = directionVector[j][k];
                    uint tmp = v[ffsStride - 2];
                    integerSequence[j] ^= tmp ^ v[(IntegerTools.ffs(~(i - highestPower | highestPower - 1u)) - 1)];

                }
                sequenceCounter += highestPower;
                firstDraw = true;
                uint remain = m - highestPower;
                for (uint j = 0; j < remain; j++)
                    nextInt32Sequence();
            }

        }

        // returns the current sequence (in integer form)
        public void CurrentSequenceInt(out uint[] u)
        {
            u = new uint[dimension];
            integerSequence.CopyTo(u, 0);
        }

        // returns the direction integers - Needed for SobolInline sequence generation
        public uint[] DirectionIntegers()
        {
            // The array is flattened row by row: direction number j of dimension i sits at i *
            // bits + j, which is the layout SobolInline's offsets assume.
            uint[] DirectionIntegers = new uint[dimension*bits];
            for (int i = 0; i < dimension; i++)
            {
                for (int j = 0; j < bits; j++)
                {
                    DirectionIntegers[i*bits+j] = directionVector[i][j];
                }
            }
            return DirectionIntegers;
        }
        // returns the vector of shift scalars assuming randomization is on
        public double[] RandomShift()
        {
            if (randomize)
            {
                // Returns the internal array itself, so changes made by the caller alter later
                // shifted draws.
                return shift;
            }
            throw new System.Exception("Random shift request on non-randomized Sobol");
        }

        public double OneThreshold()
        {
            return oneThreshold;
        }

        public int Bits()
        {
            return bits;
        }

        public double NormalizationFactor()
        {
            return normalizationFactor;
        }

    }
}
