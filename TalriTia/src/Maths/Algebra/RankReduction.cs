using System;

namespace TalriTia.Maths.Algebra
{
    public class RankReduction
    {

        /// <summary>
        /// Square root reduction 
        /// This function only returns the rho_hat matrix, which is symmetric and 
        /// respects the unit-diagonal constraint (correlation-like matrix)
        /// but it might not be well defined. This also depends on the chosen rank
        /// </summary>
        /// <param name="fullCorrelation"></param>
        /// <param name="rank"></param>
        /// <returns></returns>
        public static Double[][] Reduce(Double[][] fullCorrelation, Int32 rank)
        {
            // Factor loadings and eigenvalues are discarded.
            Double[][] rho;
            Double[] eigen;
            return Reduce(fullCorrelation, rank, out rho, out eigen);
        }

        /// <summary>
        /// Square root reduction
        /// This reduction also outputs eigenvalues and the factor loading matrix that might not result in well defined matrix
        /// after Hermitian squaring
        /// </summary>
        /// <param name="fullCorrelation"></param>
        /// <param name="rank"></param>
        /// <param name="factorLoading"></param>
        /// <param name="eigenvalues"></param>
        /// <returns></returns>
        public static Double[][] Reduce(Double[][] fullCorrelation, Int32 rank, out Double[][] factorLoading, out Double[] eigenvalues)
        {
            factorLoading = ReduceSquareRoot(fullCorrelation, rank, out eigenvalues);

            // The loadings have unit row norms, which gives the result a unit diagonal.
            return HermitSquare(factorLoading);
        }

        /// <summary>
        /// Sqare root rank reduction that directly outputs the factor loading matrix
        /// which has dimension mxn with m > n so that the square root correlation matrix 
        /// is mxm and well-defined (has unit diagonal)
        /// </summary>
        /// <param name="fullCorrelation"></param>
        /// <param name="rank"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static Double[][] ReduceSquareRoot(Double[][] fullCorrelation, Int32 rank, out Double[] e)
        {
            Int32 n = fullCorrelation.Length;

            // Only the first row length is checked. A rank equal to n is accepted and keeps every
            // factor.
            if (fullCorrelation[0].Length != n || rank > n)
                throw new Exception("Correlation matrix must be square and rank lower than size");

            // Example: [[1, 0.5], [0.5, 1]] has eigenvalues 1.5 and 0.5. With rank 1 both
            // normalised rows become equal, so the reduced matrix is all ones.
            SVDecomposition svd = new SVDecomposition(fullCorrelation);

            Double[][] u;
            // Full properties L become: l_i = U_i * sqrt(eigenvalues_i)
            svd.GetU(out u);

            // Calculate square root
            Double[] sqrtEig = new Double[n];
            svd.Eigenvalues(out e);

            for (int i = 0; i < n; i++)
            {
                // Keeps the first rank eigenvalues in the order Eigenvalues returns them. The rest
                // become zero, so their columns of U drop out, while the loading matrix stays n by
                // n.
                if (i < rank)
                    sqrtEig[i] = Math.Sqrt(e[i]);
                else sqrtEig[i] = 0.0;
            }


            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // Column j of U is scaled by sqrt(e_j), so row i becomes the factor loading
                    // l_i.
                    u[i][j] *= sqrtEig[j];
                }
            }

            // Normalize
            Double[] norms = new Double[n];
            // Normalising each row to unit length restores the unit diagonal after truncation. A
            // rank of 0 or less leaves zero rows with zero norm, which gives NaN.
            for (int i = 0; i < n; i++)
            {
                Double sqSum = 0;

                for (int j = 0; j < n; j++)
                {
                    sqSum += Math.Pow(u[i][j], 2.0);
                }

                norms[i] = Math.Sqrt(sqSum);
            }

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    u[i][j] /= norms[i];
                }
            }

            return u;
        }

        /// <summary>
        /// Squares a matrix: M = L * L^T
        /// L need not be a square matrix
        /// </summary>
        /// <param name="rho"></param>
        /// <returns></returns>
        public static Double[][] HermitSquare(Double[][] rho)
        {
            Int32 n = rho.Length;
            Int32 nf = rho[0].Length;

            Double[][] newRho = new Double[n][].SetSize(n);

            for (int i = 0; i < n; i++)
            {
                // Only j <= i is computed, and the upper triangle is copied afterwards because L
                // L^T is symmetric. Rows of L may have any length nf, and the result is n by n.
                for (int j = 0; j <= i; j++)
                {
                    Double sum = 0.0;
                    for (int k = 0; k < nf; k++)
                    {
                        sum += rho[i][k] * rho[j][k];
                    }
                    newRho[i][j] = sum;
                }
            }

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    if (j > i)
                        newRho[i][j] = newRho[j][i];
                }
            }

            return newRho;
        }
    }
}
