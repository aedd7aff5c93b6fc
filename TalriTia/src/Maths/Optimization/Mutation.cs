using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Mutation operator
    /// </summary>
    public abstract class Mutation
    {
        protected PseudoRandomSequence prn;
        public abstract void Mutate(ref Point[] offsprings, int generation);
        /// <summary>
        /// Subclasses share this generator. Its first 1000 values are skipped, so its draws are
        /// offset from other operators built with the same arguments.
        /// </summary>
        public Mutation()
        {
            prn = new MersenneTwister(1, (uint) 1);
            prn.Skip(1000); // Start further in the sequence in case of Halton numbers
        }
    }
}
