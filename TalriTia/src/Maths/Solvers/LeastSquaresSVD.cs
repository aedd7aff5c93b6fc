/*
 * Fits parameters by building the nPoints by nX design matrix f[j][i] = F[i].Value(X[j]) and
 * solving it against Y through SVDecomposition, without forming normal equations.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Solvers
{
    public class LeastSquaresSVD : LeastSquaresSolver
    {
        public void Regress(out double[] parameters, double[][] X, double[] Y, RegressionFunction[] F)
        {

            int nX     = F.Length;
            int nPoints= X.Length;

            if (Y.Length != nPoints) throw new Exception("Invalid number of points in Least Square SVD");

            double[][] f = (new double[nPoints][]).Set(new double[nX]);

            for (int j = 0 ; j < nPoints; ++j)
            {
                double[] x = X[j];

                for (int i = 0; i < nX; ++i)
                    f[j][i] = F[i].Value(x);
            }

            SVDecomposition decomp = new SVDecomposition(f);

            // The cutoff scales with the point count: nPoints = 100 and GetSV(0) = 2 give 2.0e-13.
            double wmax = nPoints * (decomp.GetSV(0)) * 1.0e-15;
            decomp.Solve(Y, out parameters,wmax);
        }
    }
}
