/*
 * Computes the bivariate normal cumulative probability. Cumulative standardizes x and y unless the
 * distribution is marked standard, resolves infinite arguments, and passes the standardized pair
 * and rho to TrueBiVariate. TrueBiVariate chooses a Gauss-Legendre node count from |rho|. Below
 * |rho| 0.925 it integrates eqn3 and adds the independent product. At or above 0.925 it combines a
 * closed-form series, an integral of eqn6 and a univariate tail term. The nested eqn3 and eqn6
 * classes are integrands whose Value the integrator calls on [-1,1]. Their parameters are fixed
 * when they are built.
 */
using System;
using System.Linq;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Sub-class of Distribution2D defining a 2D normal distribution
    /// </summary>
    public class NormalDistribution2D : Distribution2D
    {
        double meanX, meanY;
        double stDevX, stDevY;
        double rho;
        /// <summary>
        /// True when Cumulative may treat its arguments as already standardized; the constructors
        /// set it and nothing shown changes it later.
        /// </summary>
        bool standard;

        /// <summary>
        /// Constructor
        /// </summary>
        public NormalDistribution2D() : this(0.0)
        {}

        /// <summary>
        /// Constructor 1
        /// </summary>
        /// <param name="meanX_">Mean of X</param>
        /// <param name="meanY_">Mean of Y</param>
        /// <param name="stDevX_">Standard deviation of X</param>
        /// <param name="stDevY_">Standard deviation of Y</param>
        /// <param name="rho_">Correlation of X and Y</param>
        public NormalDistribution2D(double meanX_, double meanY_, double stDevX_, double stDevY_, double rho_)
        {
            this.meanX = meanX_;
            this.meanY = meanY_;
            this.stDevX = stDevX_;
            this.stDevY = stDevY_;
            this.rho = rho_;

            // The flag is set only when all four moments pass EqualTo at 1e-13. Rho plays no part,
            // so a standard pair may still be correlated.
            if (meanX.EqualTo(0.0, 1e-13) && meanY.EqualTo(0.0, 1e-13) && stDevX.EqualTo(1.0, 1e-13) && stDevY.EqualTo(1.0, 1e-13))
                standard = true;

            else standard = false;
        }

        /// <summary>
        /// Constructor 2 for standard normal distribution
        /// </summary>
        /// <param name="rho_">Correlation of X and Y</param>
        public NormalDistribution2D(double rho_)
        {
            this.meanX = this.meanY = 0.0;
            this.stDevX = this.stDevY = 1.0;
            this.rho = rho_;
            standard = true;
        }

        /// <summary>
        /// Cumulative distribution function for 2 correlated normal random variates X and Y (Bivariate Gaussian)
        /// </summary>
        /// <param name="x">Variate X</param>
        /// <param name="y">Variate Y</param>
        /// <returns>Value of cumulative distribution function</returns>
        public override double Cumulative(double x, double y)
        {
            // Example: meanX 1, stDevX 2 and x 3 give lx = (3-1)/2 = 1.
            double lx = standard ? x : Standardize(x, meanX, stDevX);
            double ly = standard ? y : Standardize(y, meanY, stDevY);

            // Only negative infinity is below Double.MinValue and only positive infinity is above
            // Double.MaxValue, so these tests catch infinite standardized values. Either value at
            // minus infinity gives 0, and one at plus infinity leaves the univariate normal of the
            // other.
            if (lx < Double.MinValue || ly < Double.MinValue)
                return 0.0;
            if (lx > Double.MaxValue)
                return new NormalDistribution().Cumulative(ly);
            if (ly > Double.MaxValue)
                return new NormalDistribution().Cumulative(lx);

            return TrueBiVariate(lx, ly, rho);
        }

        private double TrueBiVariate(double x, double y, double rho)
        {
        // More nodes are used as the correlation grows: |rho| below 0.3 uses 12, below 0.75 uses
        // 24, otherwise 40.
        Integration.GaussLegendre integrator = null;
            if (Math.Abs(rho) < 0.3)
                integrator = new Integration.GaussLegendre(12);
            else if (Math.Abs(rho) < 0.75)
                integrator = new Integration.GaussLegendre(24);
            else
                integrator = new Integration.GaussLegendre(40);

            NormalDistribution normalDistribution = new NormalDistribution();

            // h and k are the negated limits, so the formulas below work with upper-tail
            // arguments.
            double h = -x;
            double k = -y;
            double hk = h * k;

            double bvn = 0.0;
            if (Math.Abs(rho) < 0.925)
            {
                // With rho exactly 0 the integral is skipped and the result is just Phi(x)Phi(y).
                if (Math.Abs(rho) > 0.0)
                {
                    double asr = Math.Asin(rho);
                    eqn3 eqn = new eqn3(h, k, asr);
                    // eqn3 maps node x in [-1,1] to the angle asr(1-x)/2, so the integral covers
                    // angles between 0 and asin(rho). The factor asr/(4 pi) combines the asr/2
                    // from that change of variable with 1/(2 pi).
                    bvn = integrator.Integrate(eqn, -1.0, 1.0);
                    bvn *= asr * (0.25 / Math.PI);
                }
                bvn += normalDistribution.Cumulative(-h) * normalDistribution.Cumulative(-k);
            }
            else // |rho| >= 0.925 
            {  
                // For negative rho, k and hk change sign so the series below works with a positive
                // correlation; the sign is undone after the series.
                if (rho < 0.0)
                {
                    k *= -1;
	                hk *= -1;
	            }
	            // At |rho| exactly 1 this block is skipped, bvn stays 0 and only the tail terms
	            // below remain. Example: rho 1, x 0.5, y -1 gives Phi(-max(-0.5, 1)) = Phi(-1).
	            if (Math.Abs(rho) < 1.0) 
	            {
		            double OmHk2 = (1.0-rho)*(1.0+rho);
		            double Omega = Math.Sqrt(OmHk2);
		            double diff = (h-k)*(h-k);
		            double Sixth = (4.0 - hk)*0.125;
		            double twelfth = (12.0 - hk)*0.0625;
                    double ex = -0.5 * (diff / OmHk2 + hk);
		            // The -100 guards here and in eqn6 drop terms whose exponential is negligible.
		            if (ex > -100.0) 
		            {
			            bvn = Omega * Math.Exp(ex)*(1.0 - Sixth*(diff-OmHk2)*(1.0-twelfth*diff/5.0)/3.0 + Sixth*twelfth*OmHk2*OmHk2/5.0);
		            }
		            if (-hk < 100.0) 
		            {
			            double sqrtdiff = Math.Sqrt(diff);
                        bvn -= Math.Exp(-hk*0.5)*2.506628274631*normalDistribution.Cumulative(-sqrtdiff/Omega)*sqrtdiff*(1.0-Sixth*diff*(1.0-twelfth*diff/5.0)/3.0);
                    }
		            // eqn6 receives half of Omega so that its u = a(1-x) runs from 0 to Omega as x
		            // goes from 1 to -1.
		            Omega /= 2.0; // for integration call

                    eqn6 eqn = new eqn6(Omega, Sixth, twelfth, diff, hk);
                    bvn += integrator.Integrate(eqn, -1.0, 1.0);
		            // integrate from -1 to 1 using the Gauss-Legendre rule.
		            bvn /= -2.0*Math.PI;
	            }
	            // For positive rho the tail term Phi(-max(h,k)) equals Phi(min(x,y)). For negative
	            // rho, k has become y, so Phi(k)-Phi(h) is added only when y > -x. Example: rho
	            // -1, x 1, y 0 gives Phi(0)-Phi(-1).
	            if (rho > 0.0)
		            bvn += normalDistribution.Cumulative(-Math.Max(h,k));
	            else 
		        {
		            bvn *= -1.0;
		            if (k > h)
                        bvn += normalDistribution.Cumulative(k) - normalDistribution.Cumulative(h);
                }
            }
            return bvn;
        }

        private double Standardize(double x, double mu, double sigma)
        {
            return (x - mu) / sigma;
        }

        // nested class for eqn3
        private class eqn3 : Functions.Function
        {
		    /// <summary>
		    /// The product and half the sum of squares of the limits are computed once, because
		    /// Value runs at every node.
		    /// </summary>
		    double hk_;
            double asr_;
            double hs_;
            public eqn3(double h, double k, double asr)
            {
                hk_ = h * k;
                hs_ = (h * h + k * k)/2;
                asr_ = asr;
            }

            public override double Value(double x)
            {
                double theSine, theSinesq;
                theSine = Math.Sin(asr_ * (-x + 1.0) * 0.5);
                theSinesq = theSine * theSine;
                return Math.Exp((theSine * hk_ - hs_) / (1.0 - theSinesq));
            }   
        }
        
        // nested class for eqn6
        private class eqn6 : Functions.Function
        {
            /// <summary>
            /// Built by TrueBiVariate with a = Omega/2, c = Sixth, d = twelfth, bs = diff and hk.
            /// </summary>
            double a_;
            double c_;
            double d_;
            double bs_;
            double hk_;
        
            public eqn6(double a, double c, double d, double bs, double hk)
            {
                a_ = a;
                c_ = c;
                d_ = d;
                bs_ = bs;
                hk_ = hk;
            }
            public override double Value(double x)
            {
                double u, us, one_minus_us;
                double ex;
                u = a_ * (-x + 1.0);
                us = Math.Abs(u * u);
                one_minus_us = Math.Sqrt(1.0 - us);

                ex = -0.5 * (bs_ / us + hk_);
                // Nodes whose exponent is at or below -100 contribute 0.
                if (ex > -100.0)
                {
                    return a_ * Math.Exp(ex) * (Math.Exp(-hk_ * (1.0 - one_minus_us) / 2.0 / (1.0 + one_minus_us)) / one_minus_us - (1.0 + c_ * us * (1.0 + d_ * us)));
                }
                return 0.0;
            }
        }
    }
}
