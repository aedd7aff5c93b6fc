/*
 * Poisson distribution over integer k with rate lambda: pointwise probabilities, a cumulative, a
 * sequential-search inverse, and sampling from its own Mersenne Twister. SetRNG must be called
 * before Draw, Knuth, InverseCDF or Reset, because rng stays null until then.
 */
using System;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Distributions
{
    public class PoissonDistribution
    {
        // Data

        private double lambda;

        private double emLambda;

        private MersenneTwister rng;

        public PoissonDistribution(double lambda_)
        {
            lambda = lambda_;

            emLambda = Math.Exp(-lambda);
        }

        public double Density(int k)
        {
            // Density λ^k·e^(−λ)/k!, with the factorial taken as a double.
            double fact = IntegerTools.Factorial(k);

            return Math.Pow(lambda, k) * emLambda / fact;
        }
                
        public double Cumulative(int k)
        {
            double accuracy = 1.0e-6;

            double v = (double)k;

            // The direct sum gives P(X ≤ k − 1), so k = 0 gives 0. It is used for k ≤ 12 or k
            // below roughly lambda − 1; the incomplete-gamma form handles the rest.
            if (k <= 12 || v < lambda - 1.0 + accuracy)
            {
                double sum = 0.0;

                for (int j = 0; j < k; j++)
                {
                    sum += Density(j);
                }

                return sum;
            }

            return 1.0 - GammaFunction.GammaP(v, lambda); 
        }

        public int CumulativeInverse(double u)
        {
            int k = 0;

            double p = emLambda;
            double pv = p;

            // Walks k upward until the running sum reaches u; e.g. lambda = 1 and u = 0.5 give pv
            // = 0.368, then 0.736, so k = 1.
            while (u > pv)
            {
                k += 1;

                p *= lambda / k;

                pv += p;
            }

            return k;
        }

        public int Draw(string method = "Knuth")
        {
            if (rng == null)
            {
                throw new Exception("Random generator not set in Poisson sampling");
            }

            int k = -1;

            if (method == "Knuth")
            {
                k = Knuth();
            }
            else if (method == "InverseCDF")
            {
                k = InverseCDF();
            }
            else
            {
                throw new Exception("Unknown sampling method in Poisson distribution: " + method);
            }

            return k;
        }

        public void Reset()
        {
            rng.Initialize();
        }

        public int Knuth()
        {
            double thld = emLambda;

            int k = 0;

            double v = 1.0;

            // Multiplies uniforms until the product drops to e^(−lambda) or below; the number of
            // factors minus one is the draw.
            while (v > thld)
            {
                ++k;

                double uniform = rng.NextReal();

                v *= uniform;
            }

            return k - 1;
        }

        public int InverseCDF()
        {
            return CumulativeInverse(rng.NextReal());
        }

        public void SetRNG(uint seed = 1)
        {
            int numberOfGenerators = 1;
            uint reSeed = seed;
            int frequency = 1000000;

            rng = new MersenneTwister(numberOfGenerators, reSeed, frequency);
        }
    }
}
