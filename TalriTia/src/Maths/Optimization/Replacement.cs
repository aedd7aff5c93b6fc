/*
 * Contract for merging offspring into the parent population; both arrays are passed by ref so
 * implementations can replace them.
 */
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Replacement operator
    /// </summary>
    public abstract class Replacement
    {
        public abstract void Replace(ref Point[] offsprings, ref Point[] parents, Fitness f);
        public Replacement()
        { }
    }
}
