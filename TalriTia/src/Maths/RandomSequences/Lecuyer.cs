/*
 * Generates doubles strictly between 0 and 1 by combining two Schrage-style multiplicative
 * generators through a 32-entry shuffle table. Initialize refills the table from the seed and
 * discards numDisregard outputs, so calling it again restarts the same sequence. NextInt, and with
 * it NextSequenceInt, always throws.
 */
using System;

namespace TalriTia.Maths.RandomSequences
{
    public class Lecuyer : PseudoRandomSequence
    {
        const long m1 = 2147483563;
        const long a1 = 40014;
        /// <summary>
        /// q and r are the quotient and remainder of m by a: 40014 * 53668 + 12211 = m1, and 40692
        /// * 52774 + 3791 = m2.
        /// </summary>
        const long q1 = 53668;
        const long r1 = 12211;

        const long m2 = 2147483399;
        const long a2 = 40692;
        const long q2 = 52774;
        const long r2 = 3791;

        const int bufferSize = 32;
        const long bufferNormalizer = 67108862;
        const double maxRandom = (1.0 - 1.0E-15);

        long seed;
        int numDisregard;
        long temp1, temp2;

        long y;
        long[] buffer;

        public Lecuyer(int dimension_, long seed_, int numDisregard_ = 1000000)
    :   base(dimension_)
        {
            seed = seed_;
            // A zero seed would keep temp1 at 0 forever, because each Schrage step maps 0 to 0.
            if (seed == 0) throw new System.Exception("0 is not allowed as seed for L'Ecuyer generator");

            numDisregard = numDisregard_;

            buffer = new long[bufferSize];
            Initialize();
        }


        public override void Initialize()
        {
            temp2 = temp1 = seed;        // initialize the buffer and Bays-Durnham shuffling table B
            // Runs 40 steps of the first generator and drops the first 8 results before filling
            // the table. temp2 keeps the raw seed until NextReal advances it.
            for (int j = ((8) + bufferSize - 1); j >= 0; j--)    // Load the shuffling table.
            {
                long k = temp1 / q1;
                temp1 = (a1 * (temp1 - k * q1) - k * r1);
                if (temp1 < 0) temp1 += m1;
                if (j < bufferSize)
                    buffer[j] = temp1;
            }
            y = buffer[0];
            Skip(numDisregard);
        }

        public override double NextReal()
        {
            long k = temp1 / q1;
            // Compute idum=(IA1*idum)%IM1 without overﬂows by Schrage’s method.
            temp1 = a1 * (temp1 - k * q1) - k * r1;
            if (temp1 < 0)
                temp1 += m1;
            k = temp2 / q2;
            // Compute idum2=(IA2*idum2)%IM2 likewise.
            temp2 = a2 * (temp2 - k * q2) - k * r2;
            if (temp2 < 0)
                temp2 += m2;
            // Example: the largest possible y, 2147483562, divided by 67108862 gives 31, the last
            // slot.
            int j = (int)(y / bufferNormalizer);         // Will be in the range 0..NTAB-1.
            y = buffer[j] - temp2;             // Here idum is shuffled, idum and idum2 are
            buffer[j] = temp1;                 // combined to generate output.
            // After this correction y lies in 1..m1-1, so rc can never be 0.
            if (y < 1)
                y += (m1 - 1);
            double rc = (double)(y) / ((double)m1);  // Because users don’t expect endpoint values.
            if (rc > maxRandom) rc = maxRandom;
            return rc;
        }

        public override uint NextInt()
        {
            throw new System.Exception("L'Ecuyer generator not available in integer form");
        }

    }

}
