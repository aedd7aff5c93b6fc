/*
 * Builds the monomial basis for polynomial regression: one RegressionPolynomial per exponent tuple
 * whose exponents sum to at most order, for 1, 2 or 3 variables. Nested loops run each exponent
 * from 0 to order and keep only tuples within that total-degree limit, so terms come out with the
 * first variable's exponent varying slowest.
 */
using System;
using System.Collections.Generic;
using TalriTia.Maths.Optimization;
using System.Linq;

namespace TalriTia.Maths.Functions
{
    /// <summary>
    /// Return a new regression function object
    /// </summary>
    public class RegressionFunctionFactory
    {
        public static RegressionFunction [] 
            GetRegressionFunctions(int dimension, int order)
        {
            // Normally:
            // dimension = 1 --> 1 + order
            // dimension = 2 --> (1 + order) * (2 + order) / 2
            // dimension = 3 --> (1 + order) * (2 + order) * (3 + order) / 6
            List<RegressionFunction> functions = new List<RegressionFunction>();
            // One exponent array is reused for every term; after each RegressionPolynomial is
            // built from it, the next tuple overwrites its entries.
            int[] componentOrder = new int[dimension];

            if (dimension == 1)
            {
                for (int i = 0; i < order + 1; i++)
                {
                    componentOrder[0] = i;
                    functions.Add(new RegressionPolynomial(componentOrder));
                }
            }

            else if (dimension == 2)
            {
                for (int i = 0; i < order + 1; i++)
                {
                    for (int j = 0; j < order + 1; j++)
                    {
                        // Keeps total degree within order; with order 2 this yields
                        // (0,0),(0,1),(0,2),(1,0),(1,1),(2,0), six terms, matching (1+2)(2+2)/2.
                        if (i + j <= order)
                        {
                            componentOrder[0] = i;
                            componentOrder[1] = j;
                            functions.Add(new RegressionPolynomial(componentOrder));
                        }
                    }
                }
           }

            else if (dimension == 3)
            {
                for (int i = 0; i < order + 1; i++)
                {
                    for (int j = 0; j < order + 1; j++)
                    {
                        for (int k = 0; k < order + 1; k++)
                        {
                            if (i + j + k <= order)
                            {
                                componentOrder[0] = i;
                                componentOrder[1] = j;
                                componentOrder[2] = k;
                                functions.Add(new RegressionPolynomial(componentOrder));
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Dimension > 3 not available in polynomial regression");
            }

            // A negative order skips every loop, so the returned array is empty.
            return functions.ToArray();
        }
    }
}
