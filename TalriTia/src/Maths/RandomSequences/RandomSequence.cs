namespace TalriTia.Maths.RandomSequences
{
    public abstract class RandomSequence
    {
        protected int dimension;
        public RandomSequence(int dimension_)
        {
            dimension = dimension_;
        }
        // skips the random sequence ahead m number of samples
        // by default, generate and discard m samples.. derived classes can have
        // more efficient algorithms
        public virtual void Skip(int m)
        {
            uint[] ui;
            for (int j = 0; j < m; j++)
                NextSequenceInt(out ui);
        }
        // Sets (or resets) generator to initial state.
        abstract public void Initialize();
        // integer in the inclusive interval [0, maxVal]
        abstract public uint NextInt();
        // double in the inclusive interval [0, 1]
        abstract public double NextReal();
        // integer sequence in the inclusive interval [0, maxVal] of dimension d=dimension
        abstract public void NextSequenceInt(out uint[] u);
        // double sequence on the unit interval [0,1] of dimension d-dimension
        abstract public void NextSequenceReal(out double[] u);
    }

    public abstract class PseudoRandomSequence : RandomSequence
    {
        public PseudoRandomSequence(int dimension_)
        : base(dimension_)
        {
        }
        /// <summary>
        /// The pseudo-random skip counts single numbers, so it advances m values regardless of
        /// dimension.
        /// </summary>
        public override void Skip(int m)
        {
            for (int j = 0; j < m; j++) NextReal();
        }
        /// <summary>
        /// A sequence takes dimension successive draws from the one stream.
        /// </summary>
        public override void NextSequenceInt(out uint[] u)
        {
            u = new uint[dimension];
            for (int j = 0; j < dimension; j++) u[j] = NextInt();
        }
        public override void NextSequenceReal(out double[] u)
        {
            u = new double[dimension];
            for (int j = 0; j < dimension; j++) u[j] = NextReal();
        }
    }

    public abstract class QuasiRandomSequence : RandomSequence
    {
        public QuasiRandomSequence(int dimension_)
        : base(dimension_)
        {
        }

        /// <summary>
        /// Only the first coordinate is returned. The whole point is advanced and the other
        /// coordinates are dropped.
        /// </summary>
        public override uint NextInt()
        {
            uint[] u;
            NextSequenceInt(out u);
            return (u[0]);
        }
        public override double NextReal()
        {
            double[] u;
            NextSequenceReal(out u);
            return (u[0]);
        }
    }

}
