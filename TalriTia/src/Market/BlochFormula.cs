using System;
using TalriTia.ClosedForms;


namespace TalriTia.Market
{
			/// <summary>
			/// Contains the Bloch functions to calculate the Normal Mixture parameters
			/// </summary>
			//
			// NormalMixtureParameter functions for means, strikes and variances can then 
			// be defined on the basis of the normalised weights.
			public class BlochFormula
			{
				/// <summary>
				/// Rises from 0 at t = 0 towards 1 as t grows, with x = 1 + t/beta. For example,
				/// beta = 2 and t = 2 give x = 2 and f = 0.6.
				/// </summary>
				public static double f(double t, double beta)
				{
				double x = 1 + t/beta;
				return 1.0 - 2.0/(1.0 + x*x);
				}
				
				/// <summary>
				/// Time derivative of f is 4x/(beta·(1 + x²)²), which equals 1/beta at t = 0.
				/// </summary>
				public static double df(double t, double beta)
				{
				double x = 1 + t/beta;
				double xSq = 1 + x*x;
				return 4.0*x/beta/(xSq*xSq);
				}

				/// <summary>
				/// Extracts the parameters for the normal mixture
				/// </summary>
				/// <param name="n"></param>
				/// <param name="x"></param>
				/// <param name="w"></param>
				/// <param name="shift"></param>
				/// <param name="beta"></param>
				/// <param name="a"></param>
				/// <param name="b"></param>
				/// <param name="c"></param>
				/// <param name="d"></param>
				/// <returns></returns>
				public static bool GetParameters(int n, double[] x, out double[] w, out double[] shift, out double[] beta,
                               out double[] a, out double[] b, out double[] c, out double[] d,
                               bool continueIfInvalid = false)
				{
				// Parameter structure is 
				// // 	[beta_1, a_1, b_1, c_1, d_1,	w_2, shift_2, beta_2, a_2, b_2, c_2, d_2, w_3, shift_3, beta_3, a_3, b_3, c_3, d_3, ...]
				double epsilon = 0.00000001;
				

				
				// Allocate memory

				w = new double[n];
				shift = new double[n];
				beta = new double[n];
				a = new double[n];
				b = new double[n];
				c = new double[n];
				d = new double[n];
				
				
				// Only the length modulo 7 is checked. n must equal (x.Length + 2)/7 for the
				// indices below to line up.
				if ((x.Length % 7 != 5) || n<1) throw new Exception("Sizes of parameters do not match in Normal Mixture Bloch");

				beta[0] = x[0];
				a[0] = x[1];
				b[0] = x[2];
				c[0] = x[3];
				d[0] = x[4];

				double wSum = 1;
				double wShiftSum = 0;
				for (int j = 1; j < n; j++)
				{
					double w_j = x[7*j-2];
					double shift_j = x[7*j-1];

					w[j] = w_j;
					shift[j] = shift_j;

					beta[j] = x[7*j+0];
					a[j] = x[7*j+1];
					b[j] = x[7*j+2];
					c[j] = x[7*j+3];
					d[j] = x[7*j+4];

					wSum -= w_j;
					wShiftSum -= w_j*shift_j;

				}

				// The first weight is the remainder of 1, and its shift makes sum w_i·shift_i
				// zero. For example, w_2 = 0.3 and shift_2 = 0.2 give w_1 = 0.7 and shift_1 ≈
				// -0.0857.
				w[0] = wSum;
				shift[0] = wShiftSum/wSum;


				// Invalid case
				bool valid = true;;
				// Only the first weight is tested here; the first shift is checked in the
				// constraint.
				if (wSum < epsilon) valid = false;

				if (!valid && !continueIfInvalid)
					throw new Exception("Invalid NormalMixture parameters");

                return valid;
				}

				/// <summary>
				///     Sets the Bloch functions so as to define all parameter dependencies
				///     on t in the Normal Mixture with Bloch Parameters
				/// </summary>
				/// <returns></returns>
				public static void BlochFunctions(int nComponents, bool shiftMean, double[] parameters,
									out NormalMixtureParameter[] weight, out NormalMixtureParameter[] mean,
				         				out NormalMixtureParameter[] strike, out NormalMixtureParameter[] var)
				{
					double[] w;
				     double[] shift;
				     double[] beta;
				     double[] a;
				     double[] b;
				     double[] c;
				     double[] d;	
					// Passed as continueIfInvalid, so invalid parameters throw here instead of
					// returning false.
					bool shiftToEnsureValid = false;
					
					GetParameters(nComponents, parameters, out w, out shift, out beta, out a, out b, out c, out d, shiftToEnsureValid);


					// weight function
					weight = new NormalMixtureParameter[nComponents];
					mean = new NormalMixtureParameter[nComponents];
					strike = new NormalMixtureParameter[nComponents];
					var = new NormalMixtureParameter[nComponents];
					
					for (int i = 0; i < nComponents; i++)
					{
						// Every weight receives the full w and beta arrays, because normalisation
						// needs all components.
						weight[i] = new BlochWeight(i, w, beta);
						// The shift goes either to the mean or to the strike. The other one gets a
						// zero coefficient and so is 0 at every t.
						if (shiftMean)
						{
						mean[i] = new BlochMean(shift[i], beta[i]);
						strike[i] = new BlochStrike(0, 1);
						}
						else
						{
						mean[i] = new BlochMean(0, 1);
						strike[i] = new BlochStrike(shift[i], beta[i]);
						}
						var[i] = new BlochVar(a[i], b[i], c[i], d[i]);
						}
				
	}

	/// <summary>
	/// Option price under the Normal Mixture with Bloch parameters
	/// </summary>
	/// <param name="F"></param>
	/// <param name="K"></param>
	/// <param name="t"></param>
	/// <param name="isCall"></param>
	/// <param name="p"></param>
	/// <param name="shiftMean"></param>
	/// <returns></returns>
	    public static double Price(double F, double K, double t, bool isCall, double[] p, bool shiftMean)
        {
             int Nparams = p.Length;

            // Lengths 5, 12, 19, ... give 1, 2, 3, ... components.
            if ((Nparams + 2) % 7 != 0)
                throw new Exception("Invalid number of parameters in Normal Mixture Bloch surface");

            int nComponents = (Nparams + 2) / 7;
            


			NormalMixtureParameter[] weights_, means_, individualStrikes_, variances_;

			BlochFunctions(nComponents, shiftMean, p, out weights_, out means_, out individualStrikes_, out variances_ );
			
            
			double[] weights = new double[nComponents];
            double[] means = new double[nComponents];
            double[] individualStrikes = new double[nComponents];
            double[] variances = new double[nComponents];
			
			for (int i = 0; i < nComponents; i++)
				{
				// Each time function is evaluated once at t to build the slice mixture.
				weights[i] = weights_[i].Value(t);
				means[i] = means_[i].Value(t);
				individualStrikes[i] = individualStrikes_[i].Value(t);
				variances[i] = variances_[i].Value(t);				
				}
			
			
            return SliceNormalMixtureFormula.Price(F, K, isCall, weights, means, individualStrikes, variances);
        }

        public static double Volatility(double t, double x, double[] p, bool shiftMean)
        {
            // Forward is 1, so x is the strike as a multiple of the forward.
            return BlackFormula.ImpliedVolatility(Price(1.0, x, t, true, p, shiftMean), 1.0, x, t, true, 0, 10.0, 1000000, 1e-7);

        }
    }
}
