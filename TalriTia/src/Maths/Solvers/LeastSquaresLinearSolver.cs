/*
 * Fits parameters through the normal equations (AᵀA)·p = Aᵀy, where A[j][i] = F[i].Value(X[j]).
 * The system goes to the LinearSystemSolver given to the constructor. Each point adds its basis
 * values into AtY and into the upper triangle of AtA.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Solvers
{
    public class LeastSquaresLinearSolver : LeastSquaresSolver
    {
        private LinearSystemSolver solver;

        public LeastSquaresLinearSolver(LinearSystemSolver solver_)
        {
            solver = solver_;
        }

        /// <summary>
        /// Return a solution found using a least squares method with a linear equation solver.
        /// </summary>
        public void Regress( out double[] parameters, double[][] X, double[] Y, RegressionFunction[] F)
        {
            int nX = F.Length;
            int nPoints = X.Length;

            // X supplies one input vector per point, so Y must have one value per vector.
            if (Y.Length != nPoints) throw new Exception ("Invalid number of points in Least Square solver");

            double[] AtY = (new double[nX]).Set(0.0);
            double[] f   = new double[nX];

            double[][] AtA = (new double[nX][]).Set((new double[nX]).Set(0.0));

            for (int j = 0; j < nPoints; ++j)
            {  
                double[] x = X[j];
                double y = Y[j];

                for (int i = 0 ; i < nX ; ++i)
                {  
                    double Z = F[i].Value(x);
                    f[i] = Z;
                    AtY[i] += (y * Z);
                }

                // Only t ≥ s is accumulated, roughly halving the work for a symmetric matrix.
                for (int s = 0; s < nX; ++s)
                     for (int t = s; t < nX; ++t) AtA[s][t] += (f[s] * f[t]);
            }

            // Mirrors the upper triangle into the lower one so the solver receives the full
            // symmetric AtA.
            for (int j =0; j < nX; ++j)
                for (int i = j + 1; i < nX; ++i)  AtA[i][j] = AtA[j][i];
      
            solver.Solve(AtA, AtY, out parameters);
        }
    }
}
