/*
 * Turns pillar times and discount factors into a discount function P(t), with one class per
 * interpolated quantity: discount factors, log discount factors, zero rates, or log discount
 * factors with an added node at time zero. PillarZeroCurve holds the shared grid and the dispatch
 * in P. P sends times up to the first pillar to LeftExtrapolation, times from the last pillar to
 * RightExtrapolation and the rest to Interpolation. SetBase must precede SetPillars, which
 * converts dates to year fractions and then calls SetPillarsSpecific so each subclass can build
 * its own interpolation grid. BumpZeroRates shifts all continuously compounded zero rates by a
 * spread, and ResetZeroRates restores the calibrated grid.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Market
{
    public abstract class PillarZeroCurve : ZeroCurve
    {
         /// <summary>
         /// Tolerance in years for treating a time as zero or negative.
         /// </summary>
         protected const double eps = 1e-8;

        private Date baseDate;
        private DayCounter dayCount;
        protected Interpolation interpolation;

        protected double[] tGrid;
        protected double[] dfGrid;
        protected int nGrid;
        protected double t0, tN;
        private bool baseIsSet;
        private bool pillarsAreSet;

        protected abstract double LeftExtrapolation(double t);
        protected abstract double RightExtrapolation(double t);
        protected abstract double Interpolation(double t);

        public PillarZeroCurve()
        {
            baseIsSet = false;
            pillarsAreSet = false;
        }

        public PillarZeroCurve(Interpolation interpolation_)
        {
            baseIsSet = false;
            pillarsAreSet = false;
            interpolation = interpolation_;
        }

        public PillarZeroCurve(string interpolationType)
        {
            baseIsSet = false;
            pillarsAreSet = false;
            interpolation = InterpolationFactory.Get(interpolationType, "None");
        }

        /// <summary>
        /// Example with t0 = 0.25 and tN = 10: t = -1e-9 and t = 0 give 1.0, t = 0.1 goes to
        /// LeftExtrapolation, t = 5 to Interpolation and t = 12 to RightExtrapolation, while t =
        /// -0.01 throws.
        /// </summary>
        public override double P(double t)
        {
            if (!pillarsAreSet)
            {
                throw new Exception("Pillars not set in zero-curve");
            }
            if (t < -eps)
            {
                throw new Exception("Negative time in discount factor");
            }
            if (t < eps)
            {
                return 1.0;
            }
            if (t <= t0)
            {
                return LeftExtrapolation(t);
            }
            if (t >= tN)
            {
                return RightExtrapolation(t);
            }
            return Interpolation(t);

        }

        /// <summary>
        /// Both SetBase and SetPillars must have run; the date becomes a year fraction from the
        /// base date using the stored day counter.
        /// </summary>
        public double P(Date d)
        {
            if (!pillarsAreSet || !baseIsSet)
            {
                throw new Exception("Zero-curve configuration not set");
            }
            return P(dayCount.YearFraction(baseDate, d));
        }

        /// <summary>
        /// A null day counter falls back to ModelDayCounter.
        /// </summary>
        public void SetBase(Date baseDate_, DayCounter dayCount_ = null)
        {
            dayCount = dayCount_ ?? new ModelDayCounter();
            baseDate = baseDate_;
            baseIsSet = true;
        }

        public void SetPillars(Date[] date, double[] df)
        {
            if (!baseIsSet)
            {
                throw new Exception("Base date and daycount not set in curve");
            }
            // A size mismatch throws before any grid is built, and an empty date array fails when
            // tGrid[0] is read.
            nGrid = date.Length;
            if(df.Length != nGrid)
            {
                throw new Exception("Mismatch of sizes in curve pillars");
            }
            dfGrid = df.Copy();
            tGrid = new double[nGrid];
            for(int i = 0; i < nGrid; i++)
            {
                tGrid[i] = dayCount.YearFraction(baseDate, date[i]);
            }
            // The first and last entries are taken as the ends of the pillar range used by P.
            t0 = tGrid[0];
            tN = tGrid[nGrid - 1];
            if(t0 < -eps || tN < -eps)
            {
                throw new Exception("Negative time found in discount factor grid");
            } 
            if (tN < eps)
            {
                throw new Exception("Last time must be strictly positive");
            }

            // pillarsAreSet is raised only after the subclass grid is built, so a failing first
            // SetPillars leaves the curve rejected by P.
            SetPillarsSpecific();

            pillarsAreSet = true;
        }

        protected virtual void SetPillarsSpecific() {}

    }

    /// <summary>
    /// Interpolates discount factors directly and extrapolates at the flat zero rate of the first
    /// or last pillar.
    /// </summary>
    public class PillarZeroCurveByBond : PillarZeroCurve
    {
        private double r0;
        private double rN;
        private double r0Save;
        private double rNSave;

        public PillarZeroCurveByBond(Interpolation interpolation_) : base(interpolation_)
        {
        }

        public PillarZeroCurveByBond(string interpolationType) 
        : base(interpolationType)
        {
        }

        protected override void SetPillarsSpecific()
        {
            // With the first pillar at time zero, the rate is taken as 0 rather than dividing by
            // t0. For example, df 0.99 at t0 = 0.5 gives r0 = -ln(0.99)/0.5, about 0.0201.
            r0 = t0 < eps ? 0.0 : -System.Math.Log(dfGrid[0]) / t0;
            rN = -System.Math.Log(dfGrid.Back()) / tN;
            interpolation.SetGrids(tGrid, dfGrid);
            // The saved rates let every bump start from the calibrated values, so two bumps do not
            // add up.
            r0Save = r0;
            rNSave = rN;
        }

        protected override double Interpolation(double t)
        {
            return interpolation.Interpolate(t);
        }

        protected override double LeftExtrapolation(double t)
        {
            return System.Math.Exp(-r0 * t);
        }
 
        protected override double RightExtrapolation(double t)
        {
            return System.Math.Exp(-rN * t);
        }

        /// <summary>
        /// Adding spread to the zero rate multiplies each discount factor by exp(-spread*t). The
        /// grid is rebuilt from dfGrid each time, so only the latest spread applies.
        /// </summary>
        public override void BumpZeroRates(double spread)
        {
            r0 = r0Save + spread;
            rN = rNSave + spread;
            double[] b = new double[nGrid];
            for (int i = 0; i < nGrid; i++)
            {
                b[i] = dfGrid[i] * System.Math.Exp(-spread * tGrid[i]);
            }
            interpolation.SetGrids(tGrid, b);
        }

        public override void ResetZeroRates()
        {
            r0 = r0Save;
            rN = rNSave;
            interpolation.SetGrids(tGrid, dfGrid);
        }
    }

    /// <summary>
    /// Interpolates the log discount factor on a grid with an extra node at time 0 and value 0. It
    /// uses the same interpolator, with its own extrapolation mode, for all three time ranges.
    /// </summary>
    public class PillarZeroCurveLogLinear : PillarZeroCurve
    {

        double[] tGrid2;
        double[] lGrid;

        // log-linear interpolation needs to be spoiled in order to avoid
        //   flat extrapolation for ZC with mature > last tenor
        public PillarZeroCurveLogLinear() 
        {
            interpolation = new LinearInterpolation(1.0000000000000002e-14);
            interpolation.SetExtrapolation("Specific");
        }

        protected override void SetPillarsSpecific()
        {
            // spoil log-linearity to obtain zero intermediate log bond
            // hence zero path dependent bit in the analytics

            tGrid2 = new double[nGrid + 1];
            // The added node makes the log bond 0 at t = 0, matching a discount factor of 1.
            tGrid2[0] = 0.0;
            for (int i = 0; i < nGrid; i++)
            {
                tGrid2[i + 1] = tGrid[i];
            }

            lGrid = new double[nGrid + 1];
            lGrid[0] = 0.0;
            for (int i = 0; i < nGrid; i++)
            {
                lGrid[i + 1] = -System.Math.Log(dfGrid[i]);
            }
            interpolation.SetGrids(tGrid2, lGrid);
        }

        protected override double Interpolation(double t)
        {
            return System.Math.Exp(-interpolation.Interpolate(t));
        }

        protected override double LeftExtrapolation(double t)
        {
            return System.Math.Exp(-interpolation.Interpolate(t));
        }

        protected override double RightExtrapolation(double t)
        {
            return System.Math.Exp(-interpolation.Interpolate(t));
        }

        /// <summary>
        /// Adding spread*t to each log bond raises every zero rate by spread, and the node at t = 0
        /// stays 0. For example, a log bond of 0.04 at t = 2 with spread 0.001 becomes 0.042.
        /// </summary>
        public override void BumpZeroRates(double spread)
        {
            double[] b2 = new double[nGrid + 1];
            for (int i = 0; i < nGrid + 1; i++)
            {
                b2[i] = lGrid[i] + spread * tGrid2[i];
            }
            interpolation.SetGrids(tGrid2, b2);
        }

        public override void ResetZeroRates()
        {
            interpolation.SetGrids(tGrid2, lGrid);
        }
    }

    /// <summary>
    /// Interpolates -ln(df) between pillars and extrapolates at the flat zero rates of the end
    /// pillars.
    /// </summary>
    public class PillarZeroCurveByLogBond : PillarZeroCurve
    {

        private double r0;
        private double rN;
        private double r0Save;
        private double rNSave;
        private double[] lGrid;

        public PillarZeroCurveByLogBond(Interpolation interpolation_) : base(interpolation_)
        {
        }

        public PillarZeroCurveByLogBond(string interpolationType)
        : base(interpolationType)
        {
        }

        protected override void SetPillarsSpecific()
        {
            r0 = t0 < eps ? 0.0 : -System.Math.Log(dfGrid[0]) / t0;
            rN = -System.Math.Log(dfGrid.Back()) / tN;
            lGrid = new double[nGrid];
            for (int i = 0; i < nGrid; i++)
            {
                lGrid[i] = -System.Math.Log(dfGrid[i]);
            }
            interpolation.SetGrids(tGrid, lGrid);

            r0Save = r0;
            rNSave = rN;
        }

        protected override double Interpolation(double t)
        {
            return System.Math.Exp(-interpolation.Interpolate(t));
        }

        protected override double LeftExtrapolation(double t)
        {
            return System.Math.Exp(-r0 * t);
        }
 
        protected override double RightExtrapolation(double t)
        {
            return System.Math.Exp(-rN * t);
        }

        /// <summary>
        /// Same rate shift as the log-linear curve: spread*t is added to each log bond, and the end
        /// rates move by spread from their saved values.
        /// </summary>
        public override void BumpZeroRates(double spread)
        {
            r0 = r0Save + spread;
            rN = rNSave + spread;
            double[] b = new double[nGrid];
            for (int i = 0; i < nGrid; i++)
            {
                b[i] = lGrid[i] + spread * tGrid[i];
            }
            interpolation.SetGrids(tGrid, b);
        }

        public override void ResetZeroRates()
        {
            r0 = r0Save;
            rN = rNSave;
            interpolation.SetGrids(tGrid, lGrid);
        }
    }

    /// <summary>
    /// Interpolates continuously compounded zero rates between pillars and returns exp(-r(t)*t).
    /// </summary>
    public class PillarZeroCurveByZeroRate : PillarZeroCurve
    {

        private double r0;
        private double rN;
        private double r0Save;
        private double rNSave;
        private double[] rGrid;

        public PillarZeroCurveByZeroRate(Interpolation interpolation_) : base(interpolation_)
        {
        }

        public PillarZeroCurveByZeroRate(string interpolationType)
        : base(interpolationType)
        {
        }

        protected override void SetPillarsSpecific()
        {
            r0 = t0 < eps ? 0.0 : -System.Math.Log(dfGrid[0]) / t0;
            rN = -System.Math.Log(dfGrid[nGrid - 1]) / tN;
            rGrid = new double[nGrid];
            // The end nodes reuse r0 and rN, so a first pillar at time zero gets rate 0; with a
            // single pillar, rN overwrites r0 in the same slot.
            rGrid[0] = r0;
            for (int i = 1; i < nGrid - 1; i++)
            {
                // For example, df 0.95 at t = 2 gives -ln(0.95)/2, about 0.0256.
                rGrid[i] = -System.Math.Log(dfGrid[i]) / tGrid[i];
            }
            rGrid[nGrid - 1] = rN;
            interpolation.SetGrids(tGrid, rGrid);

            r0Save = r0;
            rNSave = rN;
        }

        protected override double LeftExtrapolation(double t)
        {
            return System.Math.Exp(-r0 * t);
        }

        protected override double RightExtrapolation(double t)
        {
            return System.Math.Exp(-rN * t);
        }

        protected override double Interpolation(double t)
        {
            return System.Math.Exp(-interpolation.Interpolate(t) * t);
        }

        /// <summary>
        /// Each node rate, including the end values, rises by spread; rGrid itself is kept for
        /// ResetZeroRates.
        /// </summary>
        public override void BumpZeroRates(double spread)
        {
            r0 = r0Save + spread;
            rN = rNSave + spread;
            double[] b = new double[nGrid];
            for (int i = 0; i < nGrid; i++)
            {
                b[i] = rGrid[i] + spread;
            }
            interpolation.SetGrids(tGrid, b);
        }

        public override void ResetZeroRates()
        {
            r0 = r0Save;
            rN = rNSave;
            interpolation.SetGrids(tGrid, rGrid);
        }
    }

    /// <summary>
    /// Minimal contract for a discount curve: a discount factor by year fraction plus a reversible
    /// parallel zero-rate bump.
    /// </summary>
    public abstract class ZeroCurve
    {
        public abstract double P(double t);
        public abstract void BumpZeroRates(double spread);
        public abstract void ResetZeroRates();
    }

}
