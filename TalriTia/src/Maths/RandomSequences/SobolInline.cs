using TalriTia.Maths.Algebra;
using System;

namespace TalriTia.Maths.RandomSequences
{
    /// <summary>
    /// Each factor on each path gets its own dimension of one Sobol sequence, laid out
    /// factor-major. Factor j on path i uses dimension pathSize*j+i; for example, pathSize 10,
    /// factor 2, path 3 gives dimension 23.
    /// </summary>
    public class SobolInline
    {
        // Sobol generator
        //
        // subsequence extraction as in
        // Richtmyer "The Evaluation of Definite Integrals, and a Quasi-Monte Carlo
        // Method Based on the Properties of Algebraic Numbers", LA-1342, Los Alamos
        // Scientific Laboratory, 1969
        //
        // This class is for the easy parallelization as per the paper ..
        // " Sobol Sequence Generator Parallelization in Quant Option Pricing"
        // It uses the pre-defined direction integers of the underlying Sobol generator.

        // factor greater than 21200 exceeds the number of available
        // primitive polynomials modulo 2

        private int nFactors;
        private int pathSize;
        private Sobol baseSobol;

        // cached quantities for fast generation
        private int bits;
        private double normalizationFactor;
        private double oneThreshold;
        private bool randomize;
        private bool warmUp;
        private int warmUpStride;
        private uint warmUpShift;

        // generation state
        private double[][] randomShift;//[numFactors] [pathSize];
        private uint[] directionIntegers;
        private double[] shift;
        private uint[] states;                  //[numFactors];
        private uint[] pathCounters;            //[numFactors];
        private int[] directionOffsets;         //[numFactors];

        // constructor
        public SobolInline(int nFactors_,
                          int pathSize_,
                          String directionStr = "JoeKuoD5",
                          bool randomize_ = false)
        {
            nFactors = nFactors_;
            pathSize = pathSize_;
            // The base Sobol dimension limit applies to the product nFactors*pathSize.
            int dimension = nFactors * pathSize;
            randomize = randomize_;

            // use inner Sobol class to do much of the work
            baseSobol = new Sobol(dimension, directionStr, randomize_);
            bits = baseSobol.Bits();
            normalizationFactor = baseSobol.NormalizationFactor();
            oneThreshold = baseSobol.OneThreshold();

            states = new uint[nFactors];
            pathCounters = new uint[nFactors];
            if (randomize)
            {
                double[] baseRandomShift = baseSobol.RandomShift();
                randomShift = NestedArrayExtension.SetSize(new double[nFactors][], pathSize);
                // shift is filled per path by SetPathIndex and exists only when randomizing.
                shift = new double[nFactors];
                for (int j = 0; j < nFactors; j++)
                {
                    int jOff = pathSize * j;
                    for (int i = 0; i < pathSize; i++)
                    {
                        randomShift[j][i] = baseRandomShift[jOff + i];
                    }
                }
            }

            directionIntegers = baseSobol.DirectionIntegers();
        }

        ///\brief Initializes current path back to 0-th element of the sequence with scrambling if used to
        ///       fast forward.
        public void SetPathIndex(int pathIdx)
        {
            // Negative path indices are not rejected here.
            if (pathIdx >= pathSize)
            {
                throw new System.Exception("Invalid path index requested in SobolInline");
            }

            if (randomize)
            {
                for (int j = 0; j < nFactors; j++)
                    shift[j] = randomShift[j][pathIdx];
            }

            // directionOffsets is created only here, so SetPathIndex must run before any draw or
            // warm-up skip.
            directionOffsets = new int[nFactors];
            for (int j = 0; j < nFactors; j++)
            {
                // The flat direction table holds bits entries per dimension. For example, bits 32,
                // pathSize 10, j=2 and pathIdx=3 give offset 32*23=736.
                directionOffsets[j] = 0 + (bits * (pathSize * j + pathIdx));
            }

            InitializeStates();
        }

        ///\brief Initializes dimension data to initial states (0) and jumps forwards if
        ///       skip ahead is specified.
        public void InitializeStates()
        {
            for (int j = 0; j < nFactors; j++)
            {
                states[j] = 0;
                pathCounters[j] = 0;
            }

            // check whether initial seed skip ahead is specified;
            if (warmUp)
            {
                for (int j = 0; j < nFactors; j++)
                {
                    // Warm-up is applied only when states are reset, so SetWarmUp must be called
                    // before SetPathIndex for it to take effect.
                    SkipAhead(j, warmUpShift);
                    pathCounters[j] += warmUpShift;
                }
            }
        }

        ///\brief Gets next integer in sequence of given factor index.
        public uint DrawInteger(int factorIdx)
        {
            uint X; // We'll be returning X when we're done
            X = pathCounters[factorIdx];
            // xor the current state with the direction integer selected by
            // the lowest zero bit of the path counter
            X = states[factorIdx] ^
            directionIntegers[directionOffsets[factorIdx] + IntegerTools.ffs(~X) - 1];
            states[factorIdx] = X;
            pathCounters[factorIdx]++;
            return X;
        }

        // gets next real number from dimension (0, 1) (default is unit interval)
        public double DrawUniform(int factorIdx)
        {
            uint X = DrawInteger(factorIdx);
            if (randomize)
            {
                return RandomizedIntToReal(X, shift[factorIdx]);
            }
            else
            {
                return IntToReal(X);
            }
        }

        // convert integer to real
        private double IntToReal(uint X)
        {
            return (double)X * normalizationFactor;
        }
        // ..with randomization
        private double RandomizedIntToReal(uint X, double shift)
        {
            // Wraps back into the unit interval by subtracting oneThreshold rather than 1.
            double u = (IntToReal(X) + shift);
            if (u > oneThreshold)
                u -= oneThreshold;
            return u;
        }

        ///\brief Sets a warm-up period of p  which sets the counters to 2^p warm-up position. This is
        ///       useful for warmup before drawing paths from a given factor.
        public void SetWarmUp(int p)
        {
            warmUp = true;
            // p must stay below 32 for 2^p to fit a uint. For example, p=10 starts every factor at
            // position 1024.
            warmUpShift = ((uint)(Math.Pow(2.0, p)));
            warmUpStride = IntegerTools.ffs(warmUpShift);
        }

        ///\brief Skips ahead to the *i-th* element in the dimension directly without drawing any samples.
        private void SkipAhead(int factorIdx, uint shift)
        {
            int ffsStride = (IntegerTools.ffs(shift));
            SkipAhead(factorIdx, shift, ffsStride);
        }
        ///\brief Skips using a precomputed fast forward stride (IntegerTools::ffs(shift))
        private void SkipAhead(int factorIdx, uint shift, int ffsStride)
        {
            // Jumps the state by shift positions in one xor. The caller passes a power of two,
            // namely warmUpShift.
            uint i = pathCounters[factorIdx] + 1;
            int doff = directionOffsets[factorIdx];
            uint xorFS = directionIntegers[(doff + ffsStride - 2)];
            states[factorIdx] = states[factorIdx] ^ xorFS ^
                directionIntegers[doff + (IntegerTools.ffs(~(i | (shift - 1u))) - 1)];
        }

        private void SkipAhead(ref uint X, uint i, uint shift, uint[] v, uint v_log2stridem1)
        {
            X = X ^ (v_log2stridem1 ^ v[IntegerTools.ffs(~(i - shift | shift - 1u)) - 1]);
        }
    }
}
