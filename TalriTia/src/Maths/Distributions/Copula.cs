/*
 * Turns independent uniforms into uniforms linked by a Gaussian copula with one common correlation
 * rho between every pair. The constructor factors the constant-correlation matrix once. Correlate
 * maps the uniforms to standard normals, mixes them through the factor rows and maps the results
 * back to uniforms.
 */
using System;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    public abstract class Copula
    {
        public abstract double[] Correlate(double[] uniforms);
    }

    public class GaussianCopula : Copula
    {
        private int size;

        private double rho;

        private double[][] factorLoading;

        public GaussianCopula(double rho_, int size_)
        {
            rho = rho_;
            size = size_;

            // Unit diagonal and rho everywhere else; e.g. size 3 with rho 0.5 gives rows [1, .5,
            // .5], [.5, 1, .5], [.5, .5, 1].
            double[][] C = new double[size][].SetSize(size);

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    C[i][j] = i == j ? 1.0 : rho;
                }
            }

            factorLoading = FactorLoading.Cholesky(C, false);
        }

        public override double[] Correlate(double[] uniforms)
        {
            int n = uniforms.Length;

            // The factor matrix is size × size, so the input must have exactly that many entries.
            if (n != size)
            {
                throw new Exception("Invalid size in Gaussian copula");
            }

            double[] normals = new double[n];

            for (int i = 0; i < n; i++)
            {
                normals[i] = NormalFunction.CumulativeInverse(uniforms[i]);
            }

            double[] explanation = new double[n].Set(0.0);

            for (int i = 0; i < n; i++)
            {
                // Each correlated normal is the inner product of one factor row with the
                // independent normals.
                explanation[i] = VectorAlgebra.InnerProduct(factorLoading[i], normals);
            }

            double[] correlatedUniforms = new double[n];

            for (int i = 0; i < n; i++)
            {
                correlatedUniforms[i] = NormalFunction.Cumulative(explanation[i]);
            }

            return correlatedUniforms;
        }
    }
}
