using System;
using System.Collections.Generic;

namespace TalriTia.Maths.Functions
{
    /// <summary>
    /// Polynomial regression of arbitrary order in each variable
    /// </summary>
    public class RegressionPolynomial : RegressionFunction
    {
        /// <summary>
        /// List of orders
        /// </summary>
        private int[] order;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="order_"></param>
        public RegressionPolynomial(int[] order_) : base(order_.Length)
        {
            // A private copy is required because the factory reuses one order array for every
            // term.
            order = order_.Copy();
        }
        /// <summary>
        /// Find value of regression function at x
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public override double Value(double[] x)
        {
            // Product of x_i^order_i. With order {2,1} and x {3,2} the result is 9 * 2 = 18.
            // Math.Pow(0, 0) is 1, so a zero order contributes 1 even at x = 0.
            double result = 1.0;
            for (int i = 0; i < dimension; i++)
            {
                result *= Math.Pow(x[i], order[i]);
            }
            return result;
        }
    }
}
