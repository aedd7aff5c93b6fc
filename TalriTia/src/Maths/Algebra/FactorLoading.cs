using System;
using System.Linq;

using TalriTia.Maths;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// FactorLoading class. Contains methods to get factor loading from a 
    /// correlation matrix. Only returns square factorloadings.
    /// </summary>
    public class FactorLoading
    {
        /// <summary>
        /// Cholesky factorloading.
        /// </summary>
        /// <param name="corr">Correlation matrix</param>
        /// <param name="flexible">If flexible == false, correlation matrix
        /// has to be positive definite. (set by default)</param>
        /// <returns>Square factorloading matrix in lower triangular form.</returns>
        public static double[][] Cholesky(double[][] corr, bool flexible = false)
        {
            int n = corr.Length;
            for (int i = 0; i < n; ++i)
                if (corr[i].Length != n)
                    throw new Exception("Input not a square matrix in Cholesky factor loading");
            // A matrix of ones has zero pivots after the first column, so the general loop would
            // throw when not flexible. It is returned as one factor column of ones, with every
            // other column zero.
            bool allOne = true;
            for (int i = 0; i < n; ++i)
                for (int j = 0; j < n; ++j)
                    if (!corr[i][j].EqualTo(1, 1.0e-13)) allOne = false;
            double[][] A = new double[n][];
            A = A.SetSize(n).Set(0);
            if (allOne)
                for (int i = 0; i < n; ++i)
                    A[i][0] = 1;
            else
            {
                // Column i is filled downward. A[i][k] and A[j][k] for k < i were already set in
                // earlier passes, so the order of the two loops must stay.
                for (int i = 0; i < n; ++i)
                    for (int j = i; j < n; ++j)
                    {
                        double sum = corr[i][j];
                        for (int k = 0; k <= i - 1; ++k)
                            sum -= A[i][k] * A[j][k];

                        if (i == j) // Diagonal elements
                        {
                            if (!flexible)
                                if (!(sum > 0))
                                    throw new Exception("Input matrix is not positive definite");
                            A[i][i] = Math.Sqrt(Math.Max(sum, 0)); // negative numbers are clipped
                        }
                        else  // Off-diagonal elements
                            // If sum is zero or small. The rest of the complete row is zero      
                            A[j][i] = sum == 0.0 ? 0.0 : sum / A[i][i];
                    }
            }
            return A;
        }

        /// <summary>
        /// Singular Value Decomposition factorloading.
        /// </summary>
        /// <param name="corr">Correlation matrix</param>
        /// <returns>Square factorloading matrix</returns>
        public static double[][] SVD(double[][] corr)
        {
            int n = corr.Length;
            for (int i = 0; i < n; ++i)
                if (corr[i].Length != n)
                    throw new Exception("Input not a square matrix in SVD factor loading");
            SVDecomposition svd = new SVDecomposition(corr);
            double[][] A;
            svd.GetU(out A);
            // U's columns are scaled by the square roots of the singular values. For a symmetric
            // positive semidefinite input U equals V, so A * A^T reproduces corr. The singular
            // values come sorted in descending order, so the first column carries the largest
            // factor.
            double[] eigen = new double[n];
            svd.Eigenvalues(out eigen);
            double[] sqrt1 = new double[n];
            for (int i = 0; i < n; ++i)
                sqrt1[i] = Math.Sqrt(eigen[i]);
            for (int i = 0; i < n; ++i)
                for (int j = 0; j < n; ++j)
                    A[i][j] *= sqrt1[j];
            return A;
        }
    }
}
