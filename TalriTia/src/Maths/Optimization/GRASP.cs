using System;
using System.Collections.Generic;
using TalriTia.Maths.RandomSequences;

namespace TalriTia.Maths.Optimization
{
    #region Example
    /// <summary>
    /// Feo T.A. and M.G.C. Resende, 1995, "Greedy Randomized Adaptive Search Procedures,"
    /// Journal of Global Optimization, 6:109-133.
    /// Rajagopalan H.K. C. F. M. Saydam,  Jing Xiao , 2008, "A multi-level resource-
    /// constrained multi-project scheduling problem using hybrid genetic algorithms,"
    /// Computers & Operations Research, vol. 35, pp. 29-45.
    /// Canuto S.A., M. G. C. Resende, and C. C. Ribeiro, 2001, "Local search with
    /// perturbations for the prize-collecting Steiner tree problem in graphs,"
    /// Networks, 38:50-58.
    /// Resende M.G.C and C.C. Ribeiro, 2003, "Greedy Randomized Adaptive Search
    ///  Procedures," Handbook of Metaheuristics, F. Glover and G. Kochenberger (eds.),
    ///  Kluwer, Boston, pp. 219-249.
    /// Resende M.G.C and J.L. Gonzalez Veiga, 1993, ?An efficient implementation of
    /// a network interior point method,? in Network Flows and Matching: First
    /// DIMACS Implementation Challenge, edited by D. S. Johnson and C. C. 
    /// McGeoch, American Mathematical Society, Providence, RI, pp. 299-348.
    /// Resende M.G.C., P. M. Pardalos, and Y.Li, 1996, ?Algorithm 754: Fortran
    /// subroutines for approximate solution of dense quadratic assignment problems
    /// using GRASP,"ACM Transactions on Mathematical Software, 22:104-118.
    /// </summary>
    #endregion
    public class GRASP: Optimizer
    {
        /// <summary>
        /// Multi-start search. One population run, then up to nIndividual individual runs started
        /// from the best point and from random other members of the final population.
        /// </summary>
        OptimizerPopulation optimizerPopulation;
        OptimizerIndividual optimizerIndividual;
        int nIndividual;
        PseudoRandomSequence prn;
        public GRASP(int maxFunctionEvals_, OptimizerPopulation p, OptimizerIndividual i,
            int nIndividual_): base(maxFunctionEvals_)
        {
            optimizerPopulation = p;
            optimizerIndividual = i;
            nIndividual = nIndividual_;
            prn = new MersenneTwister(1, (uint)1);
        }

        public override Point Minimize(Fitness f)
        {
            // Apply the optimizer with a population
            best = optimizerPopulation.Minimize(f);
            bestEver = best.Copy();

            // Create new list of records and fill in the first one (original point)
            recordList.Clear();
            // The history continues from the population run's records. The individual runs' own
            // records are not merged; only improvements found here are appended.
            recordList = new List<Record>(optimizerPopulation.GetRecord());

            // Apply the optimizer with an individual N times starting around
            // the first solutions
            if (!Termination(f, 0) &&  nIndividual != 0)
            {
                List<Point> list = new List<Point>(optimizerPopulation.GetPopulation());
                int n = list.Count;
                list.Sort();
                // The best member is left out because the first start already uses it.
                Point[] sorted = new Point[n - 1];
                for (int j = 0; j < n - 1; j++)
                    sorted[j] = list[j + 1]; // Skip 1st element --> already available

                for (int i = 0; i < nIndividual && !Termination(f, 0); i++)
                {
                    Point initPoint; 
                    if (i == 0)
                        initPoint = best;
                    else
                        initPoint = sorted[prn.NextInt() % (ulong)(n - 1)];

                    optimizerIndividual.SetInitialPoint(initPoint.Coordinate);
                    // Forces the individual optimizer to start from the chosen point instead of
                    // drawing one.
                    optimizerIndividual.RandomInit = false;
                    Point solution = optimizerIndividual.Minimize(f);

                    Point[] pts = new Point[2];
                    pts[0] = best;
                    pts[1] = solution;
                    // Ties keep the earlier best.
                    best = SelectBestPoint(pts);

                    if (best.Fitness < bestEver.Fitness)
                    {
                        bestEver = best.Copy();
                        recordList.Add(new Record(f.Evals, bestEver.Fitness));
                    }
                }
            }
            
            // At termination, update the f function evaluation counter
            FunctionEvals = f.Evals;

            return best.Copy();
        }
        public override void Initialize(Fitness f, bool enforceConstraint = true)
        {
            ResetRandomSequence();
            optimizerPopulation.Initialize(f, enforceConstraint);
        }
        protected override void ResetRandomSequence()
        {
            base.ResetRandomSequence();
            prn.Initialize();
        }
        public override void SetInitializationRange(double[] initLwBound_, double[] initUpBound_)
        {
            optimizerPopulation.SetInitializationRange(initLwBound_, initUpBound_);
            optimizerIndividual.SetInitializationRange(initLwBound_, initUpBound_);
        }
        /// <summary>
        /// Only the population run takes a given start. Individual starts are chosen during
        /// Minimize.
        /// </summary>
        public override void SetInitialPoint(double[] initPoint_)
        {
            optimizerPopulation.SetInitialPoint(initPoint_);
        }
        public override void SetInitialPopulation(double[][] initPopulation_)
        {
            optimizerPopulation.SetInitialPopulation(initPopulation_);
        }
    }
}
