using TalriTia.Maths.Algebra;
using System;
using System.Collections.Generic;

namespace TalriTia.Maths.Interpolations
{
    /// <summary>
    /// Passes a zero second-derivative condition at both ends to CubicSpline; the other arguments
    /// are the same as the factory's FlatSpline, apart from the end conditions.
    /// </summary>
    public class NaturalMonotonicCubicSpline : CubicSpline
    {
        public NaturalMonotonicCubicSpline() : base("SecondDerivative", 0.0,
            "SecondDerivative", 0.0, true, "Spline") 
        { }
    }

    /// <summary>
    /// Subclasses compute inside [xGrid[0], xGrid[nGrid - 1]] and supply their own left and right
    /// extrapolation. Interpolate chooses between the three by comparing x with the end nodes.
    /// </summary>
    public abstract class Interpolation
    {
        protected double[]  xGrid, yGrid;
        protected int       nGrid;
        protected abstract  double InterpolateSpecific(double x);
        protected abstract double ExtrapolateLeftSpecific(double x);
        protected abstract double ExtrapolateRightSpecific(double x);

        private enum ExtrapolationType { None, Specific, Constant };
        private ExtrapolationType extrapolationType;
        private Boolean gridsAreSet;

        public Interpolation()
        {
            gridsAreSet = false;
            SetExtrapolation();
        }
        /// <summary>
        /// Only "None", "Specific" and "Constant" are accepted; any other string throws, and the
        /// previous setting stays in place.
        /// </summary>
        public void SetExtrapolation(string extrapolationType_ = "Specific")
        {
            if (extrapolationType_ == "None") extrapolationType = ExtrapolationType.None;
            else if (extrapolationType_ == "Specific") extrapolationType = ExtrapolationType.Specific;
            else if (extrapolationType_ == "Constant") extrapolationType = ExtrapolationType.Constant;
            else throw new System.Exception("Invalid extrapolation type: " + extrapolationType_);
        }
        /// <summary>
        /// nGrid is set before the size check and gridsAreSet before SetGridsSpecific, so a
        /// subclass hook can rely on both. xGrid is expected to be ascending, because the lookups
        /// use UpperBound.
        /// </summary>
        public void SetGrids(double[] xGrid_, double[] yGrid_)
        {
            xGrid = xGrid_.Copy();
            yGrid = yGrid_.Copy();
            nGrid = xGrid.Length;
            if (yGrid.Length != nGrid)
                throw new System.Exception("Interpolation grid sizes are inconsistent");
            gridsAreSet = true;
            SetGridsSpecific();
        }
        public double Interpolate(double x)
        {
            if (!gridsAreSet)
                throw new System.Exception("Interpolation grids not set");
            // A point equal to either end node counts as inside and goes to InterpolateSpecific,
            // not to an extrapolation.
            return x < xGrid[0] ? ExtrapolateLeft(x) : x > xGrid[nGrid - 1] ? ExtrapolateRight(x) : InterpolateSpecific(x);
        }
        protected virtual void SetGridsSpecific()
        { }
        private double ExtrapolateLeft(double x)
        {
            // With "Constant" the end node's y value is returned, whatever the distance from the
            // grid.
            if (extrapolationType == ExtrapolationType.None || !gridsAreSet)
                throw new System.Exception("Extrapolation not set");
            if (extrapolationType == ExtrapolationType.Specific)
                return ExtrapolateLeftSpecific(x);
            else if (extrapolationType == ExtrapolationType.Constant)
                return yGrid[0];
            else
                throw new System.Exception("Unexpected error #1");
        }
        private double ExtrapolateRight(double x)
        {
            if (extrapolationType == ExtrapolationType.None || !gridsAreSet)
                throw new System.Exception("Extrapolation not set");
            if (extrapolationType == ExtrapolationType.Specific)
                return ExtrapolateRightSpecific(x);
            else if (extrapolationType == ExtrapolationType.Constant)
                return yGrid[nGrid - 1];
            else
                throw new System.Exception("Unexpected error #2");
        }
    }

    public class InterpolationFactory
    {
        /// <summary>
        /// "Volatility", "FlatLinear", "FlatSpline", "Hermite", "FlatHermite", "MonotoneConvex" and
        /// "FlatMonotoneConvex" ignore extrapolationType. The Flat types always use constant
        /// extrapolation.
        /// </summary>
        public static Interpolation Get(string interpolationType, string extrapolationType = "Specific")
        {
            Interpolation interpolation;

            if (interpolationType == "Linear")
            {
                interpolation = new LinearInterpolation();
                interpolation.SetExtrapolation(extrapolationType);
            }
            else if (interpolationType == "NaturalCubicSpline")
            {
                interpolation = new NaturalCubicSpline();
                interpolation.SetExtrapolation(extrapolationType);
            }
            else if (interpolationType == "NaturalMonotonicCubicSpline")
            {
                interpolation = new NaturalMonotonicCubicSpline();
                interpolation.SetExtrapolation(extrapolationType);
            }
            else if (interpolationType == "Volatility")
                interpolation = new VolatilityInterpolation(1.0000000000000002e-14);
            else if (interpolationType == "FlatLinear")
            {
                interpolation = new LinearInterpolation();
                interpolation.SetExtrapolation("Constant");
            }
            else if (interpolationType == "FlatSpline")
            {
                interpolation = new CubicSpline("FirstDerivative", 0.0, "FirstDerivative", 0.0, true, "Spline");
                interpolation.SetExtrapolation("Constant");
            }
            else if (interpolationType == "Hermite")
            {
                interpolation = new HermiteSpline();
                interpolation.SetExtrapolation("Specific");
            }
            else if (interpolationType == "FlatHermite")
            {
                interpolation = new HermiteSpline();
                interpolation.SetExtrapolation("Constant");
            }
            else if (interpolationType == "MonotoneConvex")
            {
                interpolation = new MonotoneConvex(0.5, 0.5, false, false);
                interpolation.SetExtrapolation("Specific");
            }
            else if (interpolationType == "FlatMonotoneConvex")
            {
                interpolation = new MonotoneConvex(0.5, 0.5, false, false);
                interpolation.SetExtrapolation("Constant");
            }
            else
                throw new System.Exception("Invalid interpolation type: " + interpolationType);

            return interpolation;
        }
    }

    public class LinearInterpolation : Interpolation
    {
        private double epsilon;
        public LinearInterpolation(double epsilon_ = 1.0000000000000002e-14)
        {
            epsilon = epsilon_;
        }
        protected override double InterpolateSpecific(double x)
        {
            double y;
            // i is the node at or just left of x. The range check in Interpolate means x >=
            // xGrid[0], so i >= 0.
            int i = xGrid.UpperBound(x) - 1;
            // When x lies on node i, yGrid[i] is returned directly and i + 1 is never read. This
            // matters at the last node, which has no right neighbour. Example: nodes (1, 10) and
            // (3, 20) at x = 2 give 10 + 5 * 1 = 15.
            y = x.EqualTo(xGrid[i], epsilon) ? yGrid[i] : yGrid[i] + (yGrid[i + 1] - yGrid[i]) / (xGrid[i + 1] - xGrid[i]) * (x - xGrid[i]);
            return y;
        }
        protected override double ExtrapolateLeftSpecific(double x)
        {
            // Slope of the first segment, so at least two nodes are needed. The right side uses
            // the last segment in the same way.
            return yGrid[0] + (yGrid[1] - yGrid[0]) / (xGrid[1] - xGrid[0]) * (x - xGrid[0]);
        }
        protected override double ExtrapolateRightSpecific(double x)
        {
            return yGrid[nGrid - 1] + (yGrid[nGrid - 1] - yGrid[nGrid - 2]) / (xGrid[nGrid - 1] - xGrid[nGrid - 2]) * (x - xGrid[nGrid - 1]);
        }
        /// <summary>
        /// Works on vectors passed in, not on the stored grids. constant selects flat instead of
        /// linear extrapolation. yVec is not checked against xVec's length, and linear
        /// extrapolation needs at least two points.
        /// </summary>
        public  double Interpolate(double x, double[] xVec, double[] yVec, bool constant = false)
        {
            double y;
            int n = xVec.Length;
            if (x < xVec[0])
                if (constant)
                    y = yVec[0];
                else
                    y = yVec[0] + (yVec[1] - yVec[0]) / (xVec[1] - xVec[0]) * (x - xVec[0]);
            else if (x > xVec.Back())
                if (constant)
                    y = yVec[n - 1];
                else
                    y = yVec[n - 1] + (yVec[n - 1] - yVec[n - 2]) / (xVec[n - 1] - xVec[n - 2]) * (x - xVec[n - 1]);
            else
            {
                int i = xVec.UpperBound(x) - 1;
                y = x.EqualTo(xVec[i], epsilon) ? yVec[i] : yVec[i] + (yVec[i + 1] - yVec[i]) / (xVec[i + 1] - xVec[i]) * (x - xVec[i]);
            }
            return     y;
        }
    }

    public class MultiLinearInterpolation
    {
        /// <summary>
        /// Y is laid out with the first grid varying fastest: the flat index is the sum of each
        /// grid's index times the product of the lengths of the grids before it. Each grid needs at
        /// least two points, and z must lie inside every grid or an exception is thrown.
        /// </summary>
        public static double Interpolate(double[] z, double[][] X, double[] Y)
        {
            // Multi-linear interpolation function with extrapolation prohibited!
            /*
            Multi-linear interpolation code is tricky.
            Let n = number of grids e.g. n = 3
            Since we are dealing with lists it is easier to start counting from 0!
            Therefore, start application of list methods to arrays first
            Then convert back to lists at end and use list methods there in favour.
            Get the number of datapoints in Y list using the sizes of the grids
            Y is a characteristic dimension n list where n is the number of grids.
            There are a total of 2^k combinations of weights.
            The code will select values from the array Y using the price attach to the k^th bit in the list l
            where the i^th bit has price 2^i.  Therefore we sum Y[i]*2^i over i, and l_j = i_j^th bit of integer l.
            For example, k = 3 (3 grids), so 2^k = 8, and we need to get at array values for
            Y[0], Y[1], ... Y[7], which means representation in binary format:
            Y[i_2 i_1 i_0] where i_2 is 2^2 = 4's bit, i_1 is 2^1 = 2's bit, i_0 is 2^0 = 1's bit.
            Now the bits on/off are determined by which grids we are using for y-value.
            e.g. j = 0 - i0, use grid point X[i_0] for 0th grid but use j + 1 for the 0th grid i.e. I_0 is 2^0
            e.g. j = 1 - i1, use grid point X[i_1] for 1st grid but use j + 1 for the 1st grid i.e. I_1 is 2^1
            e.g. j = 1 - i2, use grid point X[i_2] for 2nd grid but use j + 1 for the 2nd grid i.e. I_2 is 2^2
            Recollect that we are trying to find where z is on X[0] X[1] X[2] based on Y[i_2 i_1 i_0].
            But wait, 
            on X[0], z may be between grids x[0]_i and x[0]_j
            on X[1], z may be between grids x[1]_i and x[1]_j
            on X[2], z may be between grids x[2]_i and x[2]_j
            Look at binary representation - i_2 i_1 i_0 - where bit 0 = 0 means use i_k, bit 0 = 1 means use j_k.
            This makes sense i.e. use smaller i's for product terms in multi-linear representation.
            */

            int n = X.Length; // = number of grids
            int sizeY = 1; // The product X[0].size() * X[1].size() * ... * X[n - 1].size()
            for (int k = 0; k < n; k++)
                sizeY *= X[k].Length;
            if (Y.Length != sizeY || z.Length != n)
                throw new Exception("Invalid sizes in multi-linear interpolation");

            int[] i = new int[n], j = new int[n];
            double zk, xk, xk1;
            for (int k = 0; k < n; k++) // k for the k^th grid
            {
                zk = z[k];
                if (zk < X[k][0] || zk > X[k].Back())
                    throw new Exception("Extrapolation not supported in multi-linear interpolation");
                // The range check above guarantees k1 >= 1, so k1 - 1 is a valid index.
                int k1 = X[k].UpperBound(zk);
                if (zk.EqualTo(X[k][k1 - 1], 1E-13) && k1 < X[k].Length) // is on the grid
                {
                    i[k] = k1 - 1;
                    j[k] = k1;
                }
                else if (k1 == X[k].Length)
                {
                    // z equals the last node, so the last interval is used to keep j in range. The
                    // weight on its lower node then works out to zero.
                    i[k] = k1 - 2;
                    j[k] = k1 - 1;
                }
                else
                {
                    i[k] = k1 - 1;
                    j[k] = k1;
                }
            }

            int size2;

            size2 = 1;
            for (int k = 0; k < n; k++)
                size2 *= 2; // 2^n  , where n = number of grids

            // Each of the 2^n corners of the enclosing cell contributes once. Bit k2 of k1 chooses
            // the lower (0) or upper (1) node on grid k2.
            int[] ibit = new int[size2];
            List<int> l = new List<int>();
            double itol = 0;
            for (int k1 = 0; k1 < size2; k1++)
            {
                // Determine which bits are on/off, coded by integers 0 1 2 ...
                IntegerTools.IntToBinary(k1, l);

                // Pad to the right any unnecessary bits in characteristic dimension
                int lSize = l.Count;
                // IntToBinary may return fewer than n bits, so zeros are appended to make l[k2]
                // valid for every grid.
                for (int k2 = 0; k2 < n - lSize; k2++)
                    l.Add(0);

                // Determine which terms are used in the interpolation (algorithm)
                int twopower = 1;
                // Product of the one-dimensional linear weights. Across all corners these sum to
                // 1.
                double iweight = 1.0;
                int iindex = 0;
                for (int k2 = 0; k2 < n; k2++)
                {
                    int ii = i[k2]; // use grid value, from below before i[k] = the i^th index of the largest # grid value <= z[k]
                    int jj = j[k2]; //   "            "     above before j[k] = the j^th index of the smallest # grid value > z[k]
                    xk = X[k2][ii]; // = value of array x[k] at value i, used below
                    xk1 = X[k2][jj]; // "     "      "    "  "  "  "  j,   "     "
                    if (l[k2] == 0) // use i-values on this (k-th) grid
                    {
                        ibit[k1] = ii;
                        iweight *= (xk1 - z[k2]) / (xk1 - xk);
                    }
                    else
                    {
                        ibit[k1] = jj;
                        iweight *= (z[k2] - xk) / (xk1 - xk);
                    }

                    // Example: grid lengths 3 and 4 with corner indices (1, 2) give 1 + 3 * 2 = 7.
                    iindex += twopower * ibit[k1];
                    twopower *= X[k2].Length;
                }

                double yiinterp = Y[iindex];
                itol += yiinterp * iweight;
            }
            return itol;
        }
    }

    /// <summary>
    /// y is held at the value of the node at or left of x until the next node. Left of the grid the
    /// constructor's value is returned; right of it, the last y.
    /// </summary>
    public class PiecewiseConstantLeftInterpolation : Interpolation
    {
        private double left;

        public PiecewiseConstantLeftInterpolation(double left_)
        {
            left = left_;
        }

        protected override double InterpolateSpecific(double x)
        {
            int i = xGrid.UpperBound(x) - 1;
            return yGrid[i];
        }

        protected override double ExtrapolateLeftSpecific(double x)
        {
            return left;
        }
        protected override double ExtrapolateRightSpecific(double x)
        {
            return yGrid.Back();
        }

        /// <summary>
        /// Needs at least one point. Sizes must match or an exception is thrown.
        /// </summary>
        public double Interpolate(double x, double[] xVec, double[] yVec)
        {
            int n = xVec.Length;
            if (yVec.Length != n)
                throw new Exception("Size inconsistent in piecewise constant interpolation");

            if (x < xVec[0])
                return left;
            else if (x > xVec.Back())
                return yVec.Back();

            int i = xVec.UpperBound(x) - 1;
            return yVec[i];
        }
    }
}
