using System.Collections.Generic;
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Cross-over operator
    /// </summary>
    public abstract class CrossOver
    {
        protected int nToProduce;
        protected PseudoRandomSequence prn;
        private Selection selection;
        int nToSelect;
        protected abstract void Cross(ref Point[] population);
        /// <summary>
        /// Leaves selection null, so the public Cross cannot be used with objects built this way.
        /// </summary>
        public CrossOver()
        {
            prn = new MersenneTwister(1, (uint)1);
        }
        public CrossOver(Selection selection_, int nToSelect_ = 2, int nToProduce_ = 2)
        {
            selection = selection_;
            nToSelect = nToSelect_;
            nToProduce = nToProduce_;
            prn = new MersenneTwister(1, (uint)1);
        }
        /// <summary>
        /// Builds the offspring array by repeated rounds of selection and crossing, each round
        /// adding at most nToSelect children. With nOffsprings 5 and two per round, three rounds
        /// run and the last adds one.
        /// </summary>
        public void Cross(ref Point[] offsprings, int nOffsprings)
        {
            // It is a simple trick to avoid generating a huge array and overcome
            // the limitations of allocation given some constraints
            List<Point> list = new List<Point>();

            // Caps the number of rounds. If nToSelect is 0, nothing is ever added and the result
            // is empty.
            int maxSearch = 1000000;
            for (int i = 0, j = 0; (j < maxSearch) && (i < nOffsprings); j++)
            {
                // Select individuals for crossing
                Point[] off;
                selection.Select(offsprings, out off, nToSelect);

                // Cross them
                Cross(ref off);

                // Incesase counter and add new Points to the list of offsprings
                for (int k = 0; (k < nToSelect) && (i < nOffsprings); i++, k++)
                {
                    list.Add(off[k].Copy());
                }
            }

            // Change reference
            offsprings = list.ToArray().Copy();
        }
    }
}
