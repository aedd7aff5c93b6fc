using System;

namespace TalriTia.Maths.Optimization
{
    #region Example
    /// <summary>
    /// Kennedy J. and R. C. Eberhart, 1995, "Particle Swarm Optimization,"
    /// Proceedings of the IEEE Internation Conference on Neural Networks,
    /// Perth, Australia, pp. 1942-1948.
    /// </summary>
    #endregion
    public class ParticleSwarm: OptimizerPopulation
    {
        /// <summary>
        /// Maximum velocities of particles
        /// </summary>
        private double[] vMax;
        /// <summary>
        /// Self-attraction weight
        /// </summary>
        private double omega;
        /// <summary>
        /// Attraction towards personal best
        /// </summary>
        private double C1;
        /// <summary>
        /// Attraction towards neighbourhood best 
        /// </summary>
        private double C2;
        /// <summary>
        /// Velocities
        /// </summary>
        private double[][] velocity;
        /// <summary>
        /// Personal best
        /// </summary>
        private Point [] personalBest;
        /// <summary>
        /// Neighbourhood best
        /// </summary>
        private Point[] neighbourhoodBest;
        /// <summary>
        /// Dimension of position vector
        /// </summary>
        private int dim;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vMax_"></param>
        /// <param name="omega_"></param>
        /// <param name="C1_"></param>
        /// <param name="C2_"></param>
        public ParticleSwarm(int maxFunctionEvals_, int nGenerations_, int nPopulation_, 
            double[] vMax_, double omega_, double C1_, double C2_ ):
            base(maxFunctionEvals_, nGenerations_, nPopulation_)
        {
            // vMax needs one entry per coordinate. It bounds both the initial and the updated
            // velocities.
            vMax = vMax_.Copy();
            omega = omega_;
            C1 = C1_;
            C2 = C2_;
            // Memory allocations
            personalBest = new Point[nPopulation];
            // Global topology: every particle's neighbourhood best is the best personal best of
            // the whole swarm.
            neighbourhoodBest = new Point[nPopulation];
        }

        /// <summary>
        /// Overrides 
        /// </summary>
        /// <param name="f"></param>
        public override Point Minimize(Fitness f)
        {
            // Inizitlize population
            Initialize(f);

            // Best and best ever - for the moment, return just the best and nothing else
            best = SelectBestPoint(population);
            bestEver = best.Copy();

            // Create new list of records and fill in the first one (original point)
            recordList.Clear();
            recordList.Add(new Record(f.Evals, bestEver.Fitness));

            //Main loop
            for (int g = 1; !Termination(f, g); g++)
            {
                // Update each particle 
                for (int i = 0; i < nPopulation; i++)
                {
                    // The velocity must be updated before the position, and the position before
                    // Evaluate, because moving makes the stored fitness stale.
                    UpdateVelocity(i);
                    UpdatePosition(i);
                    // Insert from outside the fitness function
                    Evaluate(f, i);
                    UpdatePersonalBest(i);
                }
                // Update neighbourhood
                for (int i = 0; i < nPopulation; i++)
                {
                    // The neighbourhood is refreshed only after all particles move, so within a
                    // generation every particle uses the previous generation's best.
                    UpdateNeighbourhoodBest(i);
                }
                // Update details of optimizer
                best = SelectBestPoint(population);
                if (best.Fitness < bestEver.Fitness)
                {
                    bestEver = best.Copy();
                    recordList.Add(new Record(f.Evals, bestEver.Fitness));
                }
            }

            // At termination, update the f function evaluation counter
            FunctionEvals = f.Evals;

            return bestEver;
        }
        /// <summary>
        /// Override base function
        /// </summary>
        /// <param name="f"></param>
        public override void Initialize(Fitness f, bool enforceConstraint = true)
        {
            base.Initialize(f, enforceConstraint);
            // Dimension comes from the first member, so every point must have the same length as
            // vMax.
            dim = population[0].Coordinate.Length;

            // Memory allocations depending on input data
            velocity = new double[nPopulation][].SetSize(dim);

            // Neighbourhood best in the initial population 
            best = SelectBestPoint(population);

            for (int i = 0; i < nPopulation; i++)
            {
                // Initialize velocities
                for (int j = 0; j < dim; j++)
                    velocity[i][j] = vMax[j] * (-1 + 2 * prn.NextReal());

                // Initialize personal best with the current particle point
                personalBest[i] = population[i].Copy();

                // Maintain a global (neighbourhood) best
                neighbourhoodBest[i] = best.Copy();
            }
        }
        private void UpdateVelocity(int j)
        {
            // Sort the pointers to reduce the number of indexes to access array components
            double[] pBest = personalBest[j].Coordinate;
            double[] nBest = neighbourhoodBest[j].Coordinate;
            double[] pos = population[j].Coordinate;
            double[] vel = velocity[j];

            // Update each component in turn
            for (int i = 0; i < dim; i++)
            {
                // Compute incremental velocity due to attraction to best points
                double inc1 = C1 * prn.NextReal() * (pBest[i] - pos[i]);
                double inc2 = C2 * prn.NextReal() * (nBest[i] - pos[i]);
                // Update velocity first in terms of increment
                double v = omega * vel[i] + inc1 + inc2;
                // Check bounds for velocities
                double vMax_ = vMax[i];
                if (v > vMax_) v = vMax_;
                if (v < -vMax_) v = -vMax_;
                // Update velocity vector
                velocity[j][i] = v;
            }
        }
        private void UpdatePosition(int j)
        {
            for (int i = 0; i < dim; i++)
            {
                // Positions move in place and are not checked against constraints.
                population[j].Coordinate[i] += velocity[j][i];
            }
        }
        private void Evaluate(Fitness f, int j)
        {
            population[j].Fitness = f.Value(population[j].Coordinate);
        }
        private void UpdatePersonalBest(int j)
        {
            // Only a strictly better position replaces the personal best.
            if (population[j].Fitness < personalBest[j].Fitness)
                personalBest[j] = population[j].Copy();
        }
        private void UpdateNeighbourhoodBest(int j)
        {
            // Each particle receives its own copy of the same best point.
            neighbourhoodBest[j] = SelectBestPoint(personalBest);
        }
    }
}
