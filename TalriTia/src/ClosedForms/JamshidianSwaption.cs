/*
 * Values a swaption as a sum of zero-coupon bond options, the Jamshidian decomposition. The caller
 * constructs it with accruals and discount factors, where pSwap[0] is at expiry, and must call
 * SetCouponAdjustments before Value, because SetStrike reads the adjustments. Value builds coupons
 * c_k = K·accrual_k + adjustment_k, adds the notional of 1 to the last, lets the subclass create
 * the JamshidianFunction and solves Σ c_k·P(r, k) = swaptionOne for r. It then sums c_k times a
 * bond call or put struck at P(r*, k). The affine subclass uses P = A·exp(−B·r).
 */
using System;

using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Solvers;
using TalriTia.Trades;
using TalriTia.Market;

namespace TalriTia.ClosedForms
{

    public abstract class JamshidianSwaption
    {

        double[] accruals;
        bool     payer;
        int      nCashFlows;

        protected double[] pSwap;
        protected double[] coupon; 
        protected double[] couponAdjustments;
        protected JamshidianFunction jamshidianFunction;
        protected double PT;
        protected double swaptionOne;
        
        /// <summary>
        /// Option on the bond paying at cash flow i with strike K; subclasses supply the model
        /// formula.
        /// </summary>
        public abstract double ZBC( int i, double K );
        public abstract void   SetJamshidianFunction();

        public JamshidianSwaption( double[] accruals_, double[] pSwap_ )
        {
            accruals = ArrayExtension.Copy<double>( accruals_ );
            pSwap    = ArrayExtension.Copy<double>( pSwap_ );
            PT       = pSwap[0];
            nCashFlows = accruals.Length;
        }

        public void SetCouponAdjustments( double[] adjustments, double one )
        {
            if ( adjustments.Length != nCashFlows )
                throw new Exception( "Mismatch in cash-flow number in Jamshidian swaption" );

            couponAdjustments = adjustments;
            swaptionOne = one;
        }

        public void SetStrike( double strike )
        {

            coupon = new double[nCashFlows];

            for ( int k = 0; k < nCashFlows; ++k )
                coupon[k] = (strike * accruals[k] + couponAdjustments[k]);

            // The final coupon also repays the unit notional.
            coupon[nCashFlows-1]++;
            
            SetJamshidianFunction();
        }

        public double Value( double strike, bool isPayer )
        {
            SetStrike( strike );
            // Set after SetStrike and before the private Value, which reads it.
            payer = isPayer;

            return Value();
        }

        double Value()
        {
            // Brent search on [−10, 10] for the rate r* at which the coupon bond portfolio equals
            // swaptionOne.
            double barR = new ZBrent( -10.0, 10.0, 10000000, 0.000001 ).Solve( jamshidianFunction, 0.0 );

            double sum = 0.0;
            double P  ; 

            for ( int k = 0; k < nCashFlows; ++k ) {
                P = jamshidianFunction.P( barR, k );
                // At r* each bond strike is P(r*, k); a payer swaption is a portfolio of bond
                // puts, a receiver one of bond calls.
                sum += coupon[k] * (payer ? ZBP( k, P ) : ZBC( k, P ));
            }
            return sum;
        }

        protected virtual double ZBP( int i, double K )
        {
            // Put–call parity for the bond option; pSwap is offset by one because index 0 holds
            // the expiry discount factor PT.
            return ZBC( i, K ) - pSwap[i+1] + K * PT;
        }

    }

    public abstract class AffineJamshidianSwaption : JamshidianSwaption
    {

        protected double[] A, B;
        
        public AffineJamshidianSwaption( double[] accruals_, double[] pSwap_, double[] A_, double[] B_ )
            : base( accruals_, pSwap_ )
        {
            A = ArrayExtension.Copy<double>( A_ );
            B = ArrayExtension.Copy<double>( B_ );
        }

        public override void SetJamshidianFunction()
        {
            jamshidianFunction = new AffineJamshidianFunction( swaptionOne, coupon, A, B );
        }
    }

    public abstract class JamshidianFunction : Function
    {
        double[] coupon; double swaptionOne;

        public JamshidianFunction( double swaptionOne_, double[] coupon_ )
        {
            coupon = ArrayExtension.Copy<double>( coupon_ );
            swaptionOne = swaptionOne_;
        }

        public override double Value( double x )
        {
            int n = coupon.Length;

            double sum = 0.0;
            for ( int k = 0; k < n; ++k )
                sum += coupon[k] * P( x, k );

            // Zero exactly at the r* that Value solves for.
            return sum - swaptionOne;
        }

        public abstract double P( double r, int i );
    }

    public class AffineJamshidianFunction : JamshidianFunction
    {
        double[] A, B;
        public AffineJamshidianFunction( double swaptionOne_, double[] coupon_, double[] A_, double[] B_ )
            : base( swaptionOne_, coupon_ )
        {
            A = ArrayExtension.Copy<double>( A_ );
            B = ArrayExtension.Copy<double>( B_ );
        }

        public override double P( double r, int i )
        {
            // Example: A = 0.98, B = 0.5 and r = 0.02 give 0.98·e^(−0.01) ≈ 0.9702.
            return A[i] * Math.Exp( -B[i] * r );
        }

    }
}
