/*
 * Represents a trivariate normal distribution. Density delegates to a NormalMultiVariate built
 * from the means and from a covariance matrix that CalculateVCV assembles. Cumulative standardizes
 * its arguments, reduces infinite ones to the univariate or a pairwise NormalDistribution2D, and
 * otherwise calls TrueTriVariate. TrueTriVariate reorders the variables and handles zero and unit
 * correlations through bivariate products; in the general case it adds an adaptive Gauss-Kronrod
 * integral over [0,1] to a base term. Kronrod evaluates Tvtmfn, which sums pntgnd terms weighted
 * by correlation arcsines. Every constructor fills all fields, and nothing shown changes them
 * afterwards.
 */
using System;
using System.Linq;

namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Sub-class of Distribution3D defining a 3D normal distribution
    /// </summary>
    public class NormalDistribution3D : Distribution3D
    {
        /// <summary>
        /// rho is the full symmetric 3x3 correlation matrix. Cumulative and the pair distributions
        /// read only entries [0][1], [0][2] and [1][2].
        /// </summary>
        double[] mean;
        double[] stDev;
        double[][] rho;
        bool standard;

        /// <summary>
        /// Standard bivariates for each pair. They take only a correlation because Cumulative
        /// passes them standardized values when the third argument is plus infinity.
        /// </summary>
        NormalDistribution2D N12;
        NormalDistribution2D N13;
        NormalDistribution2D N23;

        /// <summary>
        /// Used only by Density, which evaluates at raw x, y and z because its mean and covariance
        /// already carry location and scale.
        /// </summary>
        NormalMultiVariate normalMultiVariate;

        NormalDistribution N = new NormalDistribution();
        /// <summary>
        /// Tolerance for the special cases in TrueTriVariate and for the stop test of its adaptive
        /// quadrature.
        /// </summary>
        const double epsilon = 1.0e-15;

        /// <summary>
        /// Constructor for standard normal distribution
        /// </summary>
        /// <param name="rho12">Correlation between X and Y</param>
        /// <param name="rho13">Correlation between X and Z</param>
        /// <param name="rho23">Correlation between Y and Z</param>
        public NormalDistribution3D(double rho12 = 0.0, double rho13 = 0.0, double rho23 = 0.0)
        {
            // Standard from the start, so Cumulative passes x, y and z unchanged to the bivariate
            // and trivariate routines.
            standard = true;

            N12 = new NormalDistribution2D(rho12);
            N13 = new NormalDistribution2D(rho13);
            N23 = new NormalDistribution2D(rho23);

            mean = new double[3].Set(0.0);
            stDev = new double[3].Set(1.0);
            rho = new double[3][].SetSize(3);
            rho[0][0] = 1.0; rho[0][1] = rho12; rho[0][2] = rho13;
            rho[1][0] = rho12; rho[1][1] = 1.0; rho[1][2] = rho23;
            rho[2][0] = rho13; rho[2][1] = rho23; rho[2][2] = 1.0;

            normalMultiVariate = new NormalMultiVariate(mean, this.CalculateVCV(stDev, rho));

        }

        /// <summary>
        /// Constructor for non-standard normal distribution
        /// </summary>
        /// <param name="mean1">Mean of X</param>
        /// <param name="mean2">Mean of Y</param>
        /// <param name="mean3">Mean of Z</param>
        /// <param name="stDev1">Standard deviation of X</param>
        /// <param name="stDev2">Standard deviation of Y</param>
        /// <param name="stDev3">Standard deviation of Z</param>
        /// <param name="rho12">Correlation between X and Y</param>
        /// <param name="rho13">Correlation between X and Z</param>
        /// <param name="rho23">Correlation between Y and Z</param>
        public NormalDistribution3D(
            double mean1, double mean2, double mean3,
            double stDev1, double stDev2, double stDev3,
            double rho12, double rho13, double rho23
            )
        {
            standard = false;

            N12 = new NormalDistribution2D(rho12);
            N13 = new NormalDistribution2D(rho13);
            N23 = new NormalDistribution2D(rho23);

            mean = new double[3];
            mean[0] = mean1; mean[1] = mean2; mean[2] = mean3;

            stDev = new double[3];
            stDev[0] = stDev1; stDev[1] = stDev2; stDev[2] = stDev3;

            rho = new double[3][].SetSize(3);
            rho[0][0] = 1.0; rho[0][1] = rho12; rho[0][2] = rho13;
            rho[1][0] = rho12; rho[1][1] = 1.0; rho[1][2] = rho23;
            rho[2][0] = rho13; rho[2][1] = rho23; rho[2][2] = 1.0;

            // standard becomes true only if all three means and deviations pass EqualTo at 1e-13,
            // which lets Cumulative skip Standardize.
            if (mean[0].EqualTo(0.0, 1e-13) && mean[1].EqualTo(0.0, 1e-13) && mean[2].EqualTo(0.0, 1e-13)
                && stDev[0].EqualTo(1.0, 1e-13) && stDev[1].EqualTo(1.0, 1e-13) && stDev[2].EqualTo(1.0, 1e-13))
                standard = true;

            normalMultiVariate = new NormalMultiVariate(mean, this.CalculateVCV(stDev, rho));
        }

        /// <summary>
        /// Constructor for standard normal distribution
        /// </summary>
        /// <param name="rho_">2D array of correlation</param>
        public NormalDistribution3D(double[][] rho_)
        {
            // Only the upper triangle and the diagonal are read, by the pair constructors, by
            // CalculateVCV and by Cumulative, so the lower triangle has no effect.
            this.rho = rho_.Copy();
            standard = true;

            N12 = new NormalDistribution2D(rho[0][1]);
            N13 = new NormalDistribution2D(rho[0][2]);
            N23 = new NormalDistribution2D(rho[1][2]);

            mean = new double[3].Set(0.0);
            stDev = new double[3].Set(1.0);

            normalMultiVariate = new NormalMultiVariate(mean, this.CalculateVCV(stDev, rho));
        }

        /// <summary>
        /// Constructor for non-standard normal distribution
        /// </summary>
        /// <param name="mean_">Array of means</param>
        /// <param name="stDev_">Array of standard deviations</param>
        /// <param name="rho_">2D array of correlation</param>
        public NormalDistribution3D(double[] mean_, double[] stDev_, double[][] rho_)
        {
            this.mean = mean_.Copy();
            this.stDev = stDev_.Copy();
            this.rho = rho_.Copy();
            standard = false;

            N12 = new NormalDistribution2D(rho[0][1]);
            N13 = new NormalDistribution2D(rho[0][2]);
            N23 = new NormalDistribution2D(rho[1][2]);

            if (mean[0].EqualTo(0.0, 1e-13) && mean[1].EqualTo(0.0, 1e-13) && mean[2].EqualTo(0.0, 1e-13)
                && stDev[0].EqualTo(1.0, 1e-13) && stDev[1].EqualTo(1.0, 1e-13) && stDev[2].EqualTo(1.0, 1e-13))
                standard = true;

            normalMultiVariate = new NormalMultiVariate(mean, this.CalculateVCV(stDev, rho));
        }
        /// <summary>
        /// Probability density function of 3 correlated normal random variates X, Y and Z (Trivariate Gaussian)
        /// </summary>
        /// <param name="x">Variate X</param>
        /// <param name="y">Variate Y</param>
        /// <param name="z">Variate Z</param>
        /// <returns>Value of probability density function</returns>
        public override double Density(double x, double y, double z)
        {
            return normalMultiVariate.Density(VectorAlgebra.MakeVector(x, y, z));
        }
        /// <summary>
        /// Cumulative distribution function for 3 correlated normal random variates X, Y and Z (Trivariate Gaussian)
        /// </summary>
        /// <param name="x">Variate X</param>
        /// <param name="y">Variate Y</param>
        /// <param name="z">Variate Z</param>
        /// <returns>Value of cumulative distribution function</returns>
        public override double Cumulative(double x, double y, double z)
        {

            double lx = standard ? x : Standardize(x, mean[0], stDev[0]);
            double ly = standard ? y : Standardize(y, mean[1], stDev[1]);
            double lz = standard ? z : Standardize(z, mean[2], stDev[2]);

            // Any standardized value at minus infinity gives 0. The checks for two plus infinities
            // run first and leave the univariate normal of the third variable. A single plus
            // infinity leaves the bivariate of the other two.
            if (lx < Double.MinValue || ly < Double.MinValue || lz < Double.MinValue)
                return 0;
            if (Double.MaxValue < ly && Double.MaxValue < lz)
                return N.Cumulative(lx);
            if (Double.MaxValue < lx && Double.MaxValue < lz)
                return N.Cumulative(ly);
            if (Double.MaxValue < lx && Double.MaxValue < ly)
                return N.Cumulative(lz);
            if (Double.MaxValue < lz)
                return N12.Cumulative(lx, ly);
            if (Double.MaxValue < ly)
                return N13.Cumulative(lx, lz);
            if (Double.MaxValue < lx)
                return N23.Cumulative(ly, lz);

            return TrueTriVariate(lx, ly, lz, rho[0][1], rho[0][2], rho[1][2]);
        }


        #region Cumulative functions
        private double Standardize(double x, double mu, double sigma)
        {
            return (x - mu) / sigma;
        }

        /// <summary>
        /// Covariance entries are sigma_a rho_ab sigma_b, filled in the upper triangle and
        /// mirrored. Example: deviations 2 and 1 with rho 0.5 give 1 in both [0][1] and [1][0].
        /// </summary>
        double[][] CalculateVCV(double[] stDev, double[][] rho)
        {
            int n = stDev.Length;
            double[][] vcv = new double[n][].SetSize(n);
            for (int a = 0; a < n; ++a)
                for (int b = a; b < n; ++b)
                {
                    vcv[a][b] = stDev[a] * rho[a][b] * stDev[b];
                    vcv[b][a] = vcv[a][b];
                }
            return vcv;
        }

        double TrueTriVariate(double x, double y, double z, double rho12, double rho13, double rho23)
        {
			// Kronrod uses WG as Gauss weights indexed by pair, WGK as weights for the center and
			// the 11 node pairs, and XGK as node offsets in units of the half-width.
			double[] WG = new double[6] {
				0.272925086777901,
				0.556685671161745,
				0.125580369464905,
				0.186290210927735,
				0.233193764591991,
				0.262804544510248 };
			double[] WGK = new double[12] { 
				0.136577794711118,
				0.00976544104596129,
				0.0271565546821044,
				0.0458293785644267,
				0.0630974247503748,
				0.0786645719322276,
				0.0929530985969007,
				0.105872074481389,
				0.116739502461047,
				0.1251587991003195,
				0.131280684229806,
				0.135193572799885 };
			 double[] XGK = new double[12] { 
				0.0,
				0.996369613889543, 
				0.978228658146057, 
				0.941677108578068, 
				0.887062599768095, 
				0.816057456656221, 
				0.730152005574049, 
				0.630599520161965, 
				0.519096129206812, 
				0.397944140952378, 
				0.269543155952345, 
				0.136113000799362 
			 };

			double Tvt = 0.0;
			double[] v = new double[4];
			v[1] = x;
			v[2] = y;
			v[3] = z;
			// v and R use indices 1 to 3. Only R[2][1], R[3][1] and R[3][2] are read; they hold
			// the correlations of (v1,v2), (v1,v3) and (v2,v3).
			double[][] R = new double[4][].SetSize(4);
			R[2][1] = rho12;
			R[3][1] = rho13;
			R[3][2] = rho23;


    		// The two swaps leave the largest absolute correlation in R[3][2]. Example: rho12 0.9,
    		// rho13 0.1, rho23 0.5 first give R21 0.1, R31 0.9, R32 0.5. The second swap then
    		// gives v = (z, x, y), R31 0.5 and R32 0.9.
    		if (Math.Abs(R[2][1]) > Math.Abs(R[3][1])){
       		 	v[2] = z; 
       		 	v[3] = y; 
       		 	R[2][1] = rho13;
       		 	R[3][1] = rho12;
    		}

    		if (Math.Abs(R[3][1]) > Math.Abs(R[3][2])){
				v[1] = v[2];
				v[2] = x;
				R[3][2] = R[3][1];
				R[3][1] = rho23;
    		}
    

    		// ********** 
    		// find the lower and upper limit in terms of the new v
    		// ********** 

			Tvt = 0.0;

			// Special cases are tried in order. All limits 0 use the arcsine closed form, so
			// all-zero correlations give 1/8. A variable uncorrelated with both others factors
			// out. R[3][2] near 1 makes v2 and v3 coincide, so the smaller limit binds. Near -1
			// the probability is a bivariate difference when v2 > -v3, otherwise 0.
			var standardNormal = new NormalDistribution();
			// Special case when all v(i) = 0 
    		if (Math.Abs(v[1]) + Math.Abs(v[2]) + Math.Abs(v[3]) < epsilon) 
    			Tvt = (1.0 + (Math.Asin(R[2][1])+Math.Asin(R[3][1])
    			        			+Math.Asin(R[3][2]))/Math.Asin(1.0))/8.0;
    		else if (Math.Abs(R[2][1]) + Math.Abs(R[3][1]) < epsilon) 
    		    Tvt = standardNormal.Cumulative(v[1]) * BiVariateCumulativeNormal(v[2],v[3],R[3][2]);
    		else if (Math.Abs(R[3][1]) + Math.Abs(R[3][2]) < epsilon) 
    		    Tvt = standardNormal.Cumulative(v[3]) * BiVariateCumulativeNormal(v[1],v[2],R[2][1]);
    		else if (Math.Abs(R[2][1]) + Math.Abs(R[3][2]) < epsilon) 
    		    Tvt = standardNormal.Cumulative(v[2]) * BiVariateCumulativeNormal(v[1],v[3],R[3][1]);
    		else if (1.0 - R[3][2] < epsilon) 
    		    Tvt = BiVariateCumulativeNormal(v[1],Math.Min(v[2],v[3]), R[2][1]);
    		else if (R[3][2] + 1.0 < epsilon) { 
    			if (v[2] > -v[3]) 
    				Tvt = BiVariateCumulativeNormal(v[1],v[2], R[2][1]) 
    					- BiVariateCumulativeNormal(v[1],-v[3], R[2][1]);
    		  	else Tvt = 0.0;
    		}
			else {
			    // General case: the base term treats v1 as independent of the pair, and the
			    // quadrature adds the effect of R[2][1] and R[3][1].
			    Tvt = BiVariateCumulativeNormal(v[2],v[3],R[3][2]) * standardNormal.Cumulative(v[1]);
				
				// ********** 
				//  Gauss Kronrod quadrature Gauss Kronrod quadrature
				// ********** 

				double[] a = new double[11];
				double[] b = new double[11];
				double[] I1k = new double[11];
				double[] Er1k = new double[11];
				Er1k[0]=0.0;

				// Slot 1 starts as [0,1]. Each pass halves interval l, keeping its lower half in
				// slot l and putting the upper half in new slot m, so the first pass gives [0,0.5]
				// and [0.5,1].
				int m = 1;
				int l = 1;
				a[1] = 0.0;
				b[1] = 1.0;
				double In2, Er2, Er, Int;
				do {
					m = m + 1;
					b[m] = b[l];
					a[m] = (a[l] + b[l])*0.5;
					b[l] = a[m];

					Kronrod(a[l], b[l], v[1], v[2], v[3], R[2][1], R[3][1], R[3][2], WG,  WGK,  XGK, 
                        out In2, out Er2);

					I1k[l] = In2;
					Er1k[l] = Er2;

					Kronrod(a[m], b[m],  v[1], v[2], v[3], R[2][1], R[3][1], R[3][2],  WG, WGK,  XGK,                     out In2, out Er2);

			        I1k[m] = In2;
			        Er1k[m] = Er2;

					Er = 0.0;
					Int = 0.0;
			
					// The total sums all m pieces, and the error is the root of their summed
					// squares. l moves to the worst piece for the next split, and the loop stops
					// at 4 Er <= epsilon or at m = 10, after at most 9 splits.
					for (int i = 1; i <= m; ++i) {
						  if (Er1k[i] > Er1k[l]) l = i;
						  Int += I1k[i];
						  Er += Math.Pow(Er1k[i], 2.0);
                    }

					Er = Math.Sqrt(Er);
				} while (4.0*Er > epsilon && m < 10);

                // 4 asin(1) equals 2 pi, the normalizing factor of the integral.
                Tvt += Int / (4.0 * Math.Asin(1.0));
            }

            return Tvt;
        }


		// Marginal cdf of BiVariate standard normal
		double BiVariateCumulativeNormal(double x, double y, double rho)
		{
            // A new standard NormalDistribution2D is created on each call; the arguments are
            // already standardized.
            NormalDistribution2D bivariateNormalDistribution = new NormalDistribution2D(rho);
            return bivariateNormalDistribution.Cumulative(x, y);
		}

		// Integrate in 1 dimension (x1): need to integrate BiVariateCumulativeNormal
		void Kronrod(double lower, double upper, 
            double l1, double l2, double l3,
            double correl21, double correl31, double correl32, 
            double [] WG , double [] WGK , double [] XGK, 
            out double Kronrodint, out double Kronroderr)
		{
              // The rule evaluates the midpoint and 11 symmetric node pairs. kronres weights all
              // 23 points with WGK, and GausRes uses the midpoint and the even-numbered pairs
              // only. Their difference times the half-width is the error estimate.
              double hlf = (upper-lower)/2.0;   // half the interval length
              double xc = (lower+upper)/2.0;     // The mid-point of the integration range
              double fc = Tvtmfn(xc, l1, l2, l3, correl21, correl31, correl32);
              double GausRes = fc*WG[0];
              double  kronres = fc*WGK[0];

				for (int i = 1 ; i <= 11 ; ++i) 
				{
                double dif = hlf*XGK[i];
                double fp = Tvtmfn(xc - dif, l1, l2, l3, correl21, correl31, correl32);
                double fm = Tvtmfn(xc + dif, l1, l2, l3, correl21, correl31, correl32);
                double fs = fm + fp;
				kronres += WGK[i]* fs;

				// Even i from 2 to 10 map to WG[1] through WG[5].
				if (i  % 2 == 0) GausRes +=  WG[i/2]*fs; // if even
			}; // i
   
			Kronrodint = kronres*hlf;
			Kronroderr = Math.Abs(GausRes - kronres)*hlf;

		}// Sub Kronrod


		// sub-function in Kronrod
		double Tvtmfn(double x, double l1, double l2, double l3, double correl21, double correl31, double correl32)
		{
   			double temp = 0.0;
   			// x runs over [0,1] and scales both arcsine angles from 0 up to their full size.
   			double asr21 = Math.Asin(correl21); // inverse sine of correlations
   			double asr31 = Math.Asin(correl31);
            
			double [] WW = new double[5];
			WW[1] = Math.Sin(asr21*x) ;
			WW[2] = Math.Pow(Math.Cos(asr21*x), 2.0);
			WW[3] = Math.Sin(asr31*x) ;
			WW[4] = Math.Pow(Math.Cos(asr31*x) , 2.0);

			
			// Each term is skipped when its arcsine is 0, so the result is 0 when both are. The
			// second call swaps l2 with l3 and the sine and cosine pair to cover the v1-v3
			// correlation.
			if (Math.Abs(asr21) > 0.0)  
				temp = asr21*pntgnd(l1, l2, l3, WW[3], correl32, WW[1], WW[2]);
			if (Math.Abs(asr31) > 0.0) 
				temp += asr31*pntgnd(l1, l3, l2, WW[1], correl32, WW[3], WW[4]);
			return temp;
		}

  

		// Negative Bivariate normal density
		double pntgnd(double ba, double bb, double bc, double ra, double rb, double r, double rr)
		{
   			double temp = 0.0;
   			// Returns 0 unless sqrho is positive. Otherwise it returns exp(-bi/2) times Phi(ai),
   			// giving 0 when ai <= -10 or bi >= 100 and exp(-bi/2) alone when ai >= 10.
   			double sqrho = rr*(rr - Math.Pow(ra - rb, 2.0) - 2.0*ra*rb*(1.0-r));
    
			if (sqrho > 0.0) { 
				double ai = (bc*rr + ba*(r*rb-ra) + bb*(r*ra-rb))/Math.Sqrt(sqrho);
				double bi = Math.Pow(ba - r*bb, 2.0)/rr + Math.Pow(bb, 2.0);
	
				if (ai > -10.0 && bi < 100.0) { 
					temp = Math.Exp(-0.5*bi);
					if (ai < 10.0) {
                        NormalDistribution standardNormal = new NormalDistribution();
						temp = temp * standardNormal.Cumulative(ai);
				    }// if ai <
			    } // if ai >
			}//       if  sqrho>0 
            return temp;
		}

        #endregion
	}
}
