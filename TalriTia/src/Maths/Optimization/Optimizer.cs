using System;
using System.Collections.Generic;
using System.Linq;
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Base of every optimizer. It holds the current and best-ever points, the improvement history
    /// and the evaluation budget shared by all subclasses.
    /// </summary>
    public abstract class Optimizer
    {
        /// <summary>
        /// Maximum number of fitness function evaluations. Iterations which do not generate
        /// a new candidate are not counted 
        /// </summary>
        private int maxFunctionEvals;
        /// <summary>
        /// Point with best fitness found so far
        /// </summary>
        protected Point best;
        /// <summary>
        /// Point with best fitness found ever
        /// </summary>
        protected Point bestEver;
        /// <summary>
        /// Lower bounds values for initialization
        /// </summary>
        private double[] initLwBound;
        /// <summary>
        /// Upper bounds values for initialization
        /// </summary>
        private double[] initUpBound;

        /// <summary>
        /// Random number drawer for initialization of fitness function
        /// </summary>
        private PseudoRandomSequence initDrawer;

        /// <summary>
        /// List of records
        /// </summary>
        protected List<Record> recordList;

        /// <summary>
        /// Minimize a given fitness function and return a Point object 
        /// with the minimizer.
        /// Any temporary variable should be created inside this function
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public abstract Point Minimize(Fitness f);

        /// <summary>
        /// Set details of optimizer which depends upon the fitness function
        /// </summary>
        /// <param name="f"></param>
        public abstract void Initialize(Fitness f, bool enforceConstraint = true);
  
        /// <summary>
        /// Set initial point(s) for optimization. Both individual-based and
        /// population-based optimizers can exploit this information. 
        /// Individual-based optimizers exploit single start, while 
        /// population-based optimizers exploit multiple starts.
        /// </summary>
        /// <param name="initPoint_"></param>
        public abstract void SetInitialPoint(double[] initPoint_);

        /// <summary>
        /// Set initial population for optimization.
        /// Population-based optimizers can exploit the whole set of points provided.
        /// Individual-based optimizers exploit just the first point of the set. 
        /// </summary>
        /// <param name="initPopulation_"></param>
        public abstract void SetInitialPopulation(double[][] initPopulation_);

        public Optimizer(int maxFunctionEvals_)
        {
            maxFunctionEvals = maxFunctionEvals_;
            // The arguments are constant, so after each ResetRandomSequence, DrawPoint repeats the
            // same starting points from run to run.
            initDrawer = new MersenneTwister(1, (uint)1, 1);
            RandomInit = false; 
            recordList = new List<Record>();
            best = new Point();
            bestEver = new Point();
        }
        /// <summary>
        /// Number of functions evaluations used in the last minimization
        /// </summary>
        public int FunctionEvals { get; set; }
        
        /// <summary>
        /// Set lower and upper bounds for initialization
        /// </summary>
        /// <param name="initLwBound_"></param>
        /// <param name="initUpBound_"></param>
        public virtual void SetInitializationRange(double[] initLwBound_,  double[] initUpBound_)
        {
            // Both bounds must have the same length, and that length fixes the dimension of every
            // drawn point.
            int n = initLwBound_.Length;
            if (initUpBound_.Length != n)
                throw new Exception("Sizes of bounds are not compatible in optimization");

            initLwBound = initLwBound_.Copy();
            initUpBound = initUpBound_.Copy();
        }

        public Record[] GetRecord()
        {
            return recordList.ToArray().Copy();
        }

        protected virtual bool Termination(Fitness f, int i)
        {
            bool term = false;

            // The budget is checked only between iterations and only once Evals exceeds it. A run
            // can therefore overshoot by one iteration's worth of evaluations, which for
            // population methods is a whole generation.
            if (f.Evals > maxFunctionEvals)
            {
                term = true;
            }
            return term;
        }
        protected virtual void ResetRandomSequence()
        {
            initDrawer.Initialize();
        }
        /// <summary>
        /// SetInitializationRange must be called first, or initLwBound is null. Coordinates are
        /// spread over each range: with bounds -1 and 3, a draw of 0.25 gives 0. The fitness is
        /// left at its default and still needs evaluating.
        /// </summary>
        protected Point DrawPoint()
        {
            int dim = initLwBound.Length;
            double[] initPoint = new double[dim];
            for (int j = 0; j < dim; j++)
            {
                var lw = initLwBound[j];
                initPoint[j] = lw + (initUpBound[j] - lw) * initDrawer.NextReal();
            }
            return new Point(initPoint);
        }
        /// <summary>
        /// Return best point, i.e., the one with smallest fitness
        /// </summary>
        /// <param name="population"></param>
        /// <returns></returns>
        protected Point SelectBestPoint(Point[] population)
        {
            // Min uses Point.CompareTo, so the smallest fitness wins, and on ties the earlier
            // element is kept.
            return population.Min().Copy(); // LINQ extension
        }
        /// <summary>
        /// When true, the initializers ignore any given starting points and draw every start inside
        /// the initialization range.
        /// </summary>
        public bool RandomInit { get;  set; }
    }
}
