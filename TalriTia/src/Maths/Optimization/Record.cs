namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// This class is used to record an optimization in terms of number of calls to
    /// the target (fitness) function.
    ///  NOTE: this class is introduced to deal with the cases when evaluation of
    ///  fitness is by any cost expensive
    ///  (1) functionEval is the number of function evaluation
    ///  (2) fitness is the current best fitness 
    /// </summary>
    public class Record
    {
        /// <summary>
        /// One entry is added each time the best-ever fitness improves. FunctionEval is the
        /// evaluation count at that moment, so the list traces fitness against cost.
        /// </summary>
        public Record(int fEval, double f)
        {
            FunctionEval = fEval;
            Fitness = f;
        }
        public int FunctionEval { get; set; }
        public double Fitness { get; set; }
    }
}
