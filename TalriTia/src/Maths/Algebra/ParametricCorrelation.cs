using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Algebra
{
    /// <summary>
    /// Subclasses supply Correlation(t1, t2), and CorrelationMatrix assembles the full matrix from
    /// it.
    /// </summary>
    public abstract class ParametricCorrelation
    {
        /// <summary>
        /// Returns the large correlation matrix of order n=t.Length
        /// given standard known functional forms
        /// t is a set of maturities (or arbitrary)
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public virtual Double[][] CorrelationMatrix(Double[] t)
        {
            Int32 n = t.Length;

            Double[][] rho = new Double[n][].SetSize(n);

            for (int i = 0; i < n; i++)
            {
                // Only pairs with i < j call Correlation, so it runs n(n-1)/2 times and need not
                // be symmetric in its arguments.
                for (int j = i + 1; j < n; j++)
                {
                    rho[i][j] = Correlation(t[i], t[j]);
                }
            }

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    // Mirroring makes the matrix symmetric whatever Correlation returns.
                    rho[i][j] = rho[j][i];
                }
            }

            for (int i = 0; i < n; i++)
            {

                // The diagonal is set last and is always 1, whatever Correlation(t, t) would give.
                rho[i][i] = 1;
            }

            return rho;
        }

        /// <summary>
        /// Basic doublet correlation definition
        /// Is overridden according to the general parametric family definition
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        protected virtual Double Correlation(Double t1, Double t2)
        {
            // Reached only by a subclass that does not override Correlation.
            throw new Exception("Doublet correlation not supported for chosen correlation model");
        }

        /// <summary>
        /// Validate the given parameters
        /// lower and upper bounds represent restriction for each case created for empirical bound restriction when calibrating
        /// the formulas are purely analytical and might be extended beyond these bounds
        /// </summary>
        /// <param name="p"></param>
        /// <param name="lwBound"></param>
        /// <param name="upBound"></param>
        /// <returns></returns>
        protected Double Validate(Double p, Double lwBound, Double upBound)
        {
            Double x = p;

            Boolean valid = true;

            if (valid)
            {
                // Both bounds are inclusive. NaN fails both comparisons and so passes.
                if (x < lwBound || x > upBound)
                    valid = false;
            }

            if (!valid)
            {
                throw new Exception("Invalid parameter in parametric correlation, valid range is ["
                    + lwBound.ToString() + ", " + upBound.ToString() + "]");
            }

            return x;
        }
    }
}
