using System;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Distributions;

namespace TalriTia.Maths.Optimization
{
    /// <summary>
    /// Single-point annealing. Candidates are normal steps around the current point, step sizes
    /// shrink per coordinate, and uphill moves can be accepted by the Metropolis rule.
    /// </summary>
    public class SimulatedAnnealing: OptimizerIndividual
    {
        private double[] stDev0;
        private double[] speed;
        private bool useMetropolis;
        private double boltzmann;

        // Statistics
        private int numViolatedConstraints;
        private int numSuccess;
        private int numUphillMoves;

        public SimulatedAnnealing(int maxFunctionEvals_, int maxIter_, double[] stDev0_,
             double[] speed_, bool useMetropolis_, double boltzmann_): base(maxFunctionEvals_, maxIter_)
        {
            stDev0 = stDev0_.Copy();
            speed = speed_.Copy();
            useMetropolis = useMetropolis_;
            boltzmann = boltzmann_;
            FunctionEvals = 1;
            numViolatedConstraints = 0;
            numSuccess = 1;
            numUphillMoves = 0;
        }
        public override Point Minimize(Fitness f)
        {
            Initialize(f);
            int n = initPoint.Coordinate.Length;
           
            // Each Sobol point is turned into a normal draw below, so the steps come from a
            // low-discrepancy sequence rather than from independent random numbers.
            var sequence = new Sobol(n, "JoeKuoD5", false);
            var logSequence = new MersenneTwister(1, 0, 1000000);
            var normal = new NormalDistribution();
            double[] sobolSequence;
            double[] stDev = stDev0.Copy();
            // Temperature falls linearly from 1. With maxIter 100 it is 0.5 after fifty
            // iterations.
            double t = 1.0;
            double maxTime = maxIter;
            double candidateFitness;

            // Reset statistics
            numSuccess = 0;
            numUphillMoves = 0;
            numViolatedConstraints = 0;

            // Create new list of records 
            recordList.Clear();

            // Initialize best point with initial one
            best = initPoint.Copy();
            best.Fitness = f.Value(best.Coordinate);
            bestEver = best.Copy();

            // Add first record
            recordList.Add(new Record(f.Evals, bestEver.Fitness));

            // Optimization loop
            for (int iter = 0; !Termination(f, iter); iter++)
            {
                // Randomly generate new candidate
                sequence.NextSequenceReal(out sobolSequence);
                // Each Sobol value in (0,1) is mapped to a standard normal quantile and scaled by
                // stDev[j]. A value of 0.5 leaves the coordinate where it is.
                for (int j = 0; j < n; j++)
                    sobolSequence[j] = best.Coordinate[j] +
                        stDev[j] * normal.CumulativeInverse(sobolSequence[j]);

                // Calculate fitness of the new candidate
                if (f.ConstraintSatisfied(sobolSequence))
                {
                    candidateFitness = f.Value(sobolSequence);

                    // If new candidate has better fitness, or if Metropolis criterion
                    // selects it, accept it as new current point
                    if (candidateFitness < best.Fitness)
                    {
                        best = new Point(sobolSequence, candidateFitness);
                        numSuccess++;
                        // If its fitness is better than best ever, record it
                        if (best.Fitness < bestEver.Fitness)
                        {
                            bestEver = best.Copy();
                            recordList.Add(new Record(f.Evals, bestEver.Fitness));
                        }
                    }
                    else if (useMetropolis)
                    {
                        // Uphill moves are accepted with probability exp(-delta / (boltzmann *
                        // t)). With delta 0.5, boltzmann 1 and t 0.5 this is about 0.37.
                        if (Math.Exp((best.Fitness - candidateFitness) / (boltzmann * t)) >
                            (logSequence.NextReal()))
                        {
                            best = new Point(sobolSequence, candidateFitness);
                            numUphillMoves++;
                            // If its fitness is better than best ever, record it
                            if (best.Fitness < bestEver.Fitness)
                            {
                                bestEver = best.Copy();
                                recordList.Add(new Record(f.Evals, bestEver.Fitness));
                            }
                        }
                    }
                }
                else
                {
                    // Infeasible candidates are never passed to f.Value and never replace the
                    // current point.
                    numViolatedConstraints++;
                }

                // Update temperature schedule
                double elapsed = iter + 1;
                t = 1.0 - elapsed / maxTime;

                // Update standard deviations
                double stDevBound = 1e-20;
                for (int j = 0; j < n; j++)
                {
                    // Step size is stDev0 * exp(-elapsed * speed). With stDev0 1 and speed 0.01 it
                    // is about 0.37 after 100 iterations. The 1e-20 floor keeps every coordinate
                    // able to move.
                    double update = stDev0[j] * Math.Exp(-elapsed * speed[j]);
                    stDev[j] = (update < stDevBound) ? stDevBound : update;
                }
            }

            // At termination, update the f function evaluation counter
            FunctionEvals = f.Evals;

            // This returns the best point ever seen, which is also what the record list tracks.
            return bestEver.Copy();
        }
    }
}
