/*
 * Prepares swaption data for Jamshidian-style pricing on a grid of expiries by maturities and
 * leaves the model-specific parts to subclasses. Calls must run in order: SetConfiguration
 * supplies scheduler and curves, SetSwaption or SetSwaptions builds the grid through
 * SetInitialValues, SetVolatility calls SetExpiry for each expiry, and then the abstract
 * ForwardPremium prices one grid cell. For each cell it keeps times and discount factors at expiry
 * and at each fixed-leg payment, the "one" term, the coupon adjustments and both leg schedules.
 * The date-based ForwardPremium overloads build a 1×1 grid and price cell (0, 0).
 */
using System;

using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Solvers;

using TalriTia.Valuation;
using TalriTia.Market;

namespace TalriTia.ClosedForms
{

    public abstract class JamshidianCalculator
    {

        protected IRSScheduler scheduler;
        YieldCurve discCurve;
        YieldCurve projCurve;
        /// <summary>
        /// When false, the coupon adjustments are all zero and only the discount curve enters the
        /// coupons.
        /// </summary>
        bool multipleCurves = true;

        ModelDayCounter modelDayCounter = new ModelDayCounter();
        
        /// <summary>
        /// Called by SetVolatility once per expiry index, so the grid must already exist.
        /// </summary>
        public abstract void SetExpiry( SRVolatility vol, int idxExpiry );

        public abstract double ForwardPremium( int expiryIdx, int tenorIdx, double strike, bool isPayer );
        /// <summary>
        /// Converts the tenor to a maturity date with the scheduler, then uses the date overload.
        /// </summary>
        public double ForwardPremium( Date valDate, Date expiryDate, Period tenor,
            double strike, bool isPayer, SRVolatility vol )
        {
            return ForwardPremium( valDate, expiryDate,
                scheduler.Maturity( expiryDate, tenor ), strike, isPayer, vol );
        }

        public double ForwardPremium( Date valDate, Date expiryDate, Date maturity,
            double strike, bool isPayer, SRVolatility vol )
        {
            // Order matters: SetVolatility loops over the nExpiries that SetSwaption has just set
            // to 1.
            SetSwaption( valDate, expiryDate, maturity );
            SetVolatility( vol );
            return ForwardPremium( 0, 0, strike, isPayer );
        }

        /// <summary>
        /// Must be called before any SetSwaption, because SetInitialValues reads scheduler and
        /// discCurve.
        /// </summary>
        public void SetConfiguration( IRSScheduler scheduler_, YieldCurve discCurve_,
            YieldCurve projCurve_, bool multipleCurves_ )
        {
            scheduler = scheduler_;
            discCurve = discCurve_; projCurve = projCurve_;
            multipleCurves = multipleCurves_;
        }

        public void SetSwaption( Date valDate, Date expiry, Date maturity )
        {
            // A single expiry and a single maturity form a 1×1 grid.
            Date[]   dates = ArrayExtension.Set( new Date[1], expiry );
            Date[][] mats = NestedArrayExtension.Set( NestedArrayExtension.SetSize<Date>( new Date[1][], 1 ), maturity );

            SetInitialValues( valDate, dates, mats );
        }

        public void SetSwaption( Date valDate, Date expiry, Period tenor )
        {
            SetSwaption( valDate, expiry, scheduler.Maturity( expiry, tenor ) );
        }

        public void SetSwaptions( Date valDate, Date[] expiries, Period[] tenors ) 
        {
            // These counts are set again by SetInitialValues from the arrays it receives.
            nExpiries = expiries.Length;
            nTenors   = tenors.Length;

            // Rectangular grid: every expiry is paired with every tenor through the scheduler.
            Date[][] Maturities = NestedArrayExtension.SetSize<Date>( new Date[nExpiries][], nTenors );

            for( int j=0; j<nExpiries; ++j )
                for( int k=0; k<nTenors; ++k )
                    Maturities[j][k] = scheduler.Maturity( expiries[j], tenors[k] );

            SetInitialValues( valDate, expiries, Maturities );
        }

        protected int nExpiries, nTenors;
        protected double[][] swaptionOne;
        protected double[][][] tSwap;
        protected double[][][] pSwap;
        protected double[][][] zeroStrikeCoupons;
        protected LegSchedule[][] fixSchedules, fltSchedules;

        public virtual void SetInitialValues( Date valDate, Date[] expiries, Date[][] maturities )
        {
            nExpiries = expiries.Length;

            // Only the outer length is checked; nTenors comes from the first row and every row is
            // read up to that length.
            if ( maturities.Length != nExpiries )
                throw new Exception( "Inconsistent schedule sizes in Jamshidian calculator" );

            nTenors = maturities[0].Length;

            swaptionOne        = NestedArrayExtension.SetSize<double>( new double[nExpiries][], nTenors );
            tSwap              = NestedArrayExtension.SetSize<double[]>( new double[nExpiries][][], nTenors );
            pSwap              = NestedArrayExtension.SetSize<double[]>( new double[nExpiries][][], nTenors );
            zeroStrikeCoupons  = NestedArrayExtension.SetSize<double[]>( new double[nExpiries][][], nTenors );
            fixSchedules = NestedArrayExtension.SetSize<LegSchedule>( new LegSchedule[nExpiries][], nTenors );
            fltSchedules = NestedArrayExtension.SetSize<LegSchedule>( new LegSchedule[nExpiries][], nTenors );

            for( int i=0; i<nExpiries; ++i ) {

                Date expiry = expiries[i];
                double tAbs = modelDayCounter.YearFraction( valDate, expiry );
                double pAbs = discCurve.P( expiry );

                for( int j=0; j<nTenors; ++j ) {

                    LegSchedule fixSchedule = scheduler.Leg1Generator().Schedule( expiry, maturities[i][j] );
                    LegSchedule fltSchedule = scheduler.Leg2Generator().Schedule( expiry, maturities[i][j] );

                    Date[] pay = fixSchedule.Pay;
                    int cf     = pay.Length;

                    // Entry 0 is the expiry and entries 1..cf are the fixed-leg pay dates, so four
                    // payments give five entries.
                    tSwap[i][j]              = new double[cf + 1];
                    pSwap[i][j]              = new double[cf + 1];
                    tSwap[i][j][0] = tAbs;
                    pSwap[i][j][0] = pAbs;
                    for( int k=0; k<cf; ++k ) {
                        Date date= pay[k];
                        tSwap[i][j][k+1] = modelDayCounter.YearFraction( valDate, date );
                        pSwap[i][j][k+1] = discCurve.P( date );
                    }

                    swaptionOne[i][j]       = SwaptionOne( expiry, fltSchedule );
                    zeroStrikeCoupons[i][j] = ZeroStrikeCoupons( fixSchedule, fltSchedule );
                    fixSchedules[i][j]      = fixSchedule;
                    fltSchedules[i][j]      = fltSchedule;
                }
            }
        }

        double SwaptionOne( Date expiry, LegSchedule fltSchedule )
        {

            Date[] star = fltSchedule.AccrualStart;
            Date[] pay  = fltSchedule.Pay;

            // Implied one parameter of Jamshidian Formula
            double one1 = discCurve.P( star[0] ) / discCurve.P( expiry );
            // Ratio of discount-curve to projection-curve factors over the first floating period;
            // it is 1 when both curves coincide, and then a start equal to the expiry gives one =
            // 1.
            double one2 = discCurve.P( pay[0] )  / discCurve.P( star[0] );
            one2        *= projCurve.P( star[0] ) / projCurve.P( pay[0] );

            return one1 * one2;
        }

        double[] ZeroStrikeCoupons( LegSchedule fixSchedule, LegSchedule fltSchedule )
        {
            // Single-curve mode gives a zero adjustment for each fixed-leg payment.
            return multipleCurves ? FloatLegDecomposer.AdjustmentToFix( discCurve, projCurve, fixSchedule, fltSchedule ) :
                ArrayExtension.Set( new double[fixSchedule.Pay.Length], 0.0 );
        }

        public void SetVolatility( SRVolatility vol )
        {
            for ( int j = 0; j < nExpiries; ++j )
                SetExpiry( vol, j );
        }

    }
}
