/*
 * Gives distributions a common base: location and scale, standardization, and numerical fallbacks
 * for the cumulative and its inverse when a subclass supplies only a density. The first Cumulative
 * call builds a grid outward from location. It integrates Density with Gauss–Legendre quadrature
 * over widening intervals until the tail pieces fall below cdfAccuracy, and it stores the
 * accumulated mass at each grid point. Later calls add one short integral to a stored grid value
 * and divide by the total. CumulativeInverse runs Newton steps or a Brent bracket search on
 * Cumulative. The protected Set methods, which subclasses call in their constructors before the
 * first evaluation, choose between these and set their tolerances.
 */
using System;
using System.Collections.Generic;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    public abstract class Distribution
    {
        protected double location;
        // ReSharper disable once InconsistentNaming
        protected double scale;
        // ReSharper disable once InconsistentNaming

        private int invMethod;
        private int invMaxIter;
        /// <summary>
        /// Number of Gauss–Legendre points used both for building the grid and for the final
        /// partial interval in Cumulative.
        /// </summary>
        private int cdfNInt;
        private double invAccuracy;
        /// <summary>
        /// Bracket ends for ZBrent, measured in scale units from location rather than as absolute x
        /// values.
        /// </summary>
        private double invLw;
        private double invUp;
        /// <summary>
        /// Outer ends of the integration grid; Cumulative returns exactly 0 or 1 beyond them.
        /// </summary>
        private double lwBound;
        private double upBound;
        /// <summary>
        /// Total density mass over the whole grid, used to divide raw integrals so the cumulative
        /// ends at 1 even when the grid misses some tail mass.
        /// </summary>
        private double norm;
        private double cdfAccuracy;

        /// <summary>
        /// Parallel arrays: cdfXGrid holds the grid points and cdfYGrid holds the unnormalized mass
        /// from cdfXGrid[0] up to each point, so cdfYGrid[0] is 0 and the last entry equals norm.
        /// </summary>
        private double[] cdfXGrid;
        private double[] cdfYGrid;
        /// <summary>
        /// False until CreateIntegrationGrid has run; SetCumulativeIntegration clears it so that
        /// changed settings rebuild the grid.
        /// </summary>
        private bool isCDFNormalized;

        public Distribution()
        {
            location = 0;
            scale = 1;
            norm = 1;
            isCDFNormalized = false;
        }

        public virtual double Density(double x)
        {
            throw new Exception("Density function not implemented yet");
        }

        public virtual double Cumulative(double x)
        {
            // The grid is built lazily on first use, so the integration settings must already be
            // in place by the time Cumulative is first called.
            if (!isCDFNormalized)
            {
                CreateIntegrationGrid();
            }

            double cumulative;

            if (x < lwBound)
            {
                cumulative = 0;
            }
            else if (x > upBound)
            {
                cumulative = 1;
            }
            else
            {
                Function density = new DensityFunction(this);
                Integration.GaussLegendre integration = new Integration.GaussLegendre(cdfNInt);
                // Picks the grid point from which the remaining piece up to x is integrated, so
                // only one short quadrature runs per call instead of integrating from the left
                // end.
                int upIndex = ArrayExtension.UpperBound(cdfXGrid, x) - 1;
                double tmpCDF = cdfYGrid[upIndex] + integration.Integrate(density, cdfXGrid[upIndex], x);
                // Dividing by norm scales the result so that upBound maps to 1.
                cumulative = tmpCDF / norm;
            }

            return cumulative;
        }

        public virtual double CumulativeInverse(double y)
        {
            if (y < 0 || y > 1)
            {
                throw new Exception("Argument out of range [0, 1]");
            }

            if (invMethod == 0)
            {
                // Newton starts at location and updates x by (F(x) - y) / f(x), using whatever
                // Cumulative and Density the subclass overrides. A zero density at an iterate
                // gives an infinite or NaN step.
                double x = location;
                int iter = 0;
                do
                {
                    x -= (Cumulative(x) - y) / Density(x);
                    iter += 1;
                    // ReSharper disable once CompareOfFloatsByEqualityOperator
                } while (Math.Abs(Cumulative(x) - y) > invAccuracy && iter < invMaxIter);
                // Reaching invMaxIter iterations throws, so the caller never receives an
                // unconverged value silently.
                if (iter >= invMaxIter)
                {
                    throw new Exception("Maximum number of iterations reached in inverse cumulative");
                }
                return x;

            }
            // The bracket is made absolute here: with location 2, scale 0.5 and the default -100
            // and 100, ZBrent searches [-48, 52].
            return SolveCumulativeInverse(y, this, invMaxIter, invAccuracy, location + invLw * scale, location + invUp * scale);
        }

        public virtual double Moment(int m)
        {
            throw new Exception("Moments not implemented yet");
        }

        /// <summary>
        /// Maps x to standard units, for example location 1, scale 2 and x = 5 give 2;
        /// StandardizeInverse undoes it.
        /// </summary>
        protected double Standardize(double x)
        {
            return (x - location) / scale;
        }

        protected double StandardizeInverse(double y)
        {
            return location + y * scale;
        }

        public double Location()
        {
            return location;
        }

        public double Scale()
        {
            return scale;
        }

        protected void SetInversionNewton(int maxIter = 100, double accuracy = 1e-9)
        {
            invMethod = 0;
            invMaxIter = maxIter;
            invAccuracy = accuracy;
        }

        protected void SetInversionZBrent(int maxIter = 100, double accuracy = 1e-9, double lw = -100, double up = 100)
        {
            invMethod = 1;
            invMaxIter = maxIter;
            invAccuracy = accuracy;
            invLw = lw;
            invUp = up;
        }

        /// <summary>
        /// Clearing isCDFNormalized makes the next Cumulative call rebuild the grid with the new
        /// point count and accuracy.
        /// </summary>
        protected void SetCumulativeIntegration(int nInt = 32, double cdfAccuracy_ = 1e-8)
        {
            cdfNInt = nInt;
            cdfAccuracy = cdfAccuracy_;
            isCDFNormalized = false; 
        }

        // Adaptive function acting on cdfX and cdfY lists
        private void AdaptiveIntegration(int maxIter, int cutOff, double xGridStep, Function integrand,
            Integration.GaussLegendre integration, ref double X, ref double intTotal,
            ref List<double> cdfX, ref List<double> cdfY, bool isLeft)
        {
            // Each pass adds one interval of width xGridStep * scale on the chosen side and stores
            // its integral. Going left, the new point and integral are inserted at the front, so
            // cdfY[j] always covers [cdfX[j], cdfX[j+1]].
            int i;
            for (i = 0; i < maxIter; i++)
            {
                double lw, up;
                double integral;
                if (isLeft) {
                    lw = X - xGridStep * scale;
                    up = X;
                    integral = integration.Integrate(integrand, lw, up);
                    cdfX.Insert(0, lw);
                    cdfY.Insert(0, integral);
                }
                else
                {
                    lw = X;
                    up = X + xGridStep * scale;
                    integral = integration.Integrate(integrand, lw, up);
                    cdfX.Add(up);
                    cdfY.Add(integral);
                }

                intTotal += integral;
                // X moves to the new outer end so the next pass, and a later call with a wider
                // step, continues from there.
                X = isLeft ? lw : up;
                // A tail piece smaller than cdfAccuracy ends the extension on this side, leaving i
                // below maxIter.
                if (Math.Abs(integral) < cdfAccuracy)
                {
                    break;
                }
            }

            // In the four-pass calls i can reach at most 4, so the cutOff of 1000 is never hit;
            // only the final 1000-pass phase can throw, and only when no interval dropped below
            // cdfAccuracy.
            if (i >= cutOff)
            {
                throw new Exception("Adaptive integration of cumulative density did not converge");
            }
        }

        // Adaptive algorithm
        private void CreateIntegrationGrid()
        {
            Function density = new DensityFunction(this);
            Integration.GaussLegendre integration = new Integration.GaussLegendre(cdfNInt);
            double xGridStep = 1;

            List<double> cdfX = new List<double>();  // integration grid
            List<double> cdfY = new List<double>();  // Cumulate PDF

            // The grid starts at location, and both sides grow from it; cdfX always holds one more
            // entry than cdfY.
            cdfX.Add(location);

            const int maxIter = 1000;  // Maximum iterations also after step increase
            double X = location;
            // X tracks the left frontier and Xinv the right frontier, each with its own running
            // integral.
            double Xinv = location;
            double intTotal = 0;   // Integral of PDF over grid points
            double intTotalInv = 0;

            // STEP 1:
            // Grid with xGridStep step

            AdaptiveIntegration(4, maxIter, xGridStep, density, integration,
                ref X, ref intTotal, ref cdfX, ref cdfY, true);

            AdaptiveIntegration(4, maxIter, xGridStep, density, integration,
                ref Xinv, ref intTotalInv, ref cdfX, ref cdfY, false);

            // Mass above 1 means the quadrature overshot, so the grid is rejected rather than
            // normalized.
            double total = intTotal + intTotalInv;

            if (total > 1)
            {
                throw new Exception("Adaptive integration of cumulative density greater than 1");
            }

            // STEP 2
            // If total < 1 continue on grid with step*2
            if (1 - total >= cdfAccuracy)
            {
                // Widening steps reach further tails with few intervals. Step 1 covers up to 4
                // scale units per side, step 2 adds up to 8 more at width 2, and step 3 uses width
                // 20 with up to 1000 passes.
                xGridStep *= 2;

                AdaptiveIntegration(4, maxIter, xGridStep, density, integration,
                    ref X, ref intTotal, ref cdfX, ref cdfY, true);

                AdaptiveIntegration(4, maxIter, xGridStep, density, integration,
                    ref Xinv, ref intTotalInv, ref cdfX, ref cdfY, false);

                total = intTotal + intTotalInv;

                if (total > 1)
                {
                    throw new Exception("Adaptive integration of cumulative density greater than 1");
                }

                // STEP 3
                // Now step*10
                if (1 - total >= cdfAccuracy)
                {
                    xGridStep *= 10;

                    AdaptiveIntegration(maxIter, maxIter, xGridStep, density, integration,
                        ref X, ref intTotal, ref cdfX, ref cdfY, true);

                    AdaptiveIntegration(maxIter, maxIter, xGridStep, density, integration,
                        ref Xinv, ref intTotalInv, ref cdfX, ref cdfY, false);
                }

                total = intTotal + intTotalInv;

                if (total > 1)
                {
                    throw new Exception("Adaptive integration of cumulative density greater than 1");
                }
            }

            // Now convert lists into real arrays 

            int n = cdfX.Count;
            cdfXGrid = new double[n];
            cdfYGrid = new double[n];

            // The loop turns the per-interval integrals into running sums. For interval masses
            // 0.1, 0.3 and 0.2, cdfYGrid becomes 0, 0.1, 0.4, 0.6, and norm ends at 0.6.
            norm = 0;
            cdfXGrid[0] = cdfX[0];
            cdfYGrid[0] = 0;
            for (int i = 1; i < n; i++)
            {
                cdfXGrid[i] = cdfX[i];
                norm += cdfY[i - 1];
                cdfYGrid[i] = norm;
            }

            lwBound = cdfXGrid[0];
            upBound = cdfXGrid.Back();
            isCDFNormalized = true;
        }

        /// <summary>
        /// Wraps the distribution's Cumulative as a Function and asks ZBrent for the x in [lw, up]
        /// whose cumulative matches the target y.
        /// </summary>
        private double SolveCumulativeInverse(double y, Distribution distribution, int maxIter, double accuracy,
            double lw, double up)
        {
            if (y < 0 || y > 1)
            {
                throw new Exception("Probability should be between 0 and 1 in cumulative density function");
            }
            Function fun = new CumulativeDensityFunction(distribution);
            Solvers.ZBrent solver = new Solvers.ZBrent(lw, up, maxIter, accuracy);
            return solver.Solve(fun, y);
        }
    }

    /// <summary>
    /// Adapter so the quadrature in Integration can evaluate the density; calls dispatch to the
    /// subclass override.
    /// </summary>
    class DensityFunction : Function
    {
        private readonly Distribution distribution;

        public DensityFunction(Distribution distribution_)
        {
            distribution = distribution_;
        }

        public override double Value(double x)
        {
            return distribution.Density(x);
        }
    }

    /// <summary>
    /// Adapter that lets the ZBrent solver evaluate the cumulative, again through the virtual
    /// override.
    /// </summary>
    class CumulativeDensityFunction : Function
    {
        private readonly Distribution distribution;

        public CumulativeDensityFunction(Distribution distribution_)
        {
            distribution = distribution_;
        }

        public override double Value(double x)
        {
            return distribution.Cumulative(x);
        }
    }
}
