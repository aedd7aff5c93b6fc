/*
 * Base for selection operators; each instance owns a Mersenne Twister built with the same fixed
 * arguments, used by subclasses through prn.
 */
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Selection operator
    /// </summary>
    public abstract class Selection
    {
        protected PseudoRandomSequence prn;
        public abstract void Select(Point[] population, out Point[] offsprings,
            int nOffsprings);
        public Selection()
        {
            prn = new MersenneTwister(1, (uint)1);
        }
    }

}
