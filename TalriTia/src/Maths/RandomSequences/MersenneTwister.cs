namespace TalriTia.Maths.RandomSequences
{
    public class MersenneTwister : PseudoRandomSequence
    {
        // See: 
        // https://en.wikipedia.org/wiki/Mersenne_twister
        // https://en.wikipedia.org/wiki/Xorshift
        const int n = 624;
        const int m = 397;
        const double DD = 2.3283064365386963e-10;
        const double DD_ = 2.3283064370807974e-10;

        uint seed;
        int numDisregard;    // drop numDisregard_ initial numbers from the sequence

        uint[] state = new uint[n];             // value of the state matrix for this instance

        uint[] seedState = new uint[n];         // seed value state matrix
        uint[] initialState = new uint[n];      // initial state matrix (user can reset to any value)
        uint[] stateSave = new uint[n];         // saved state matrix (for save and restore functionality) 0..N-1    N
        int p;                  // p points to the next number to be used 0..N
        int pInit;              // saved value for one-time restoration 0..N
        int stateIdInit;        // ID of saved one-time-restore state
        int pSave;              // value to restore
        int stateId;            // ID of state to restore

        public MersenneTwister(int dimension_, uint seed_,
                     int numDisregard_ = 1000000)
        : base(dimension_)
        {
            seed = seed_;
            numDisregard = numDisregard_;
            // Initialize reseeds and then discards numDisregard values, by default one million.
            Initialize();
        }

        // integer in the inclusive interval [0, 2^32 - 1]
        public override uint NextInt()
        {
            return rand_int32();
        }

        // double in the open-open interval (0.0, 1.0)
        public override double NextReal()
        {
            // Adding 0.5 keeps the result off 0. Even 2^32-1 gives (2^32-0.5)*2^-32, which is
            // below 1.
            return ((rand_int32() + 0.5) * DD);
        }

        // generator function
        private uint rand_int32()
        {
            // p==n means the pool of 624 values is used up. SetSeed sets p to n, so the first draw
            // always regenerates.
            if (p == n) GenState();
            uint u = state[p++];
            // Tempering shifts and masks scramble the raw state word before it is returned.
            uint a = u ^ (u >> 11);
            uint b = a ^ ((a << 7) & 0x9D2C5680U);
            uint c = b ^ ((b << 15) & 0xEFC60000U);
            return c ^ (c >> 18);
        }

        // initializes this MersenneTwister generator to a value indicated by seed
        public override void Initialize()
        {
            SetSeed(seed);
            Skip(numDisregard);
        }

        // initializes this MersenneTwister to a value given by seed
        private void SetSeed(uint seed)
        {
            state[0] = seed & 0xFFFFFFFFU;
            for (uint j = 1; j < n; j++)
            {
                state[j] = 1812433253U *
                (state[j - 1] ^ (state[j - 1] >> 30)) + j;
                state[j] &= 0xFFFFFFFFU;
            }
            // The copies into seedState, initialState and stateSave are never read by generation.
            p = n;
            for (uint j = 0; j < n; j++)
                seedState[j] = state[j];

            SetInitialState(0);

            // this is the initial state matrix
            //  user can reset to this state by calling Initialize()
        }

        // initializes this MersenneTwister to the initial state also announces
        // that this state had id as an identiﬁer
        private void SetInitialState(int id)
        {
            stateIdInit = id;
            for (int j = 0; j < n; j++)
                initialState[j] = state[j];
            pInit = p;

            SaveState(0);
        }

        // saves the current state of this MersenneTwister  announces that this
        // state had id as an identiﬁer
        private void SaveState(int id)
        {
            stateId = id;
            pSave = p;
            for (int j = 0; j < n; j++) stateSave[j] = state[j];
        }

        // Twists the u and v values into the twist_int32 function outcome
        private uint Twiddle(uint u, uint v)
        {
            // Joins the top bit of u with the low 31 bits of v and shifts right. The fixed matrix
            // constant is xored in only when v is odd.
            return ((((u & (0x80000000U)) | (v & 0x7FFFFFFFU)) >> 1)
            ^ ((v & 0x1U) != 0U ? (uint)0x9908B0DF : (uint)0x0U));
        }

        // updates the state of this instance once the pool of numbers is
        //  exhausted
        private void GenState()
        {
            int j;
            // The update is split into ranges so that no modulo indexing is needed. The second
            // loop reads state[j+m-n], which the first loop has already updated, so the loop order
            // must be kept.
            for (j = 0; j < n - m; j++) state[j] = state[j + m] ^ Twiddle(state[j], state[j + 1]);
            for (j = n - m; j < n - 1; j++) state[j] = state[j + m - n] ^ Twiddle(state[j], state[j + 1]);
            // The last word pairs with state[0], which is already twisted.
            state[n - 1] = state[m - 1] ^ Twiddle(state[n - 1], state[0]);
            p = 0;
        }
    }
}
