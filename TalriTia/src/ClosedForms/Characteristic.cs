/*
 * Prices European options from a model's log characteristic function by Fourier integration over
 * [0, upBound]. Characteristic supplies the log characteristic function, an integrand for the
 * adaptive route and a scale used to set the upper bound. CharacteristicOption.Set picks the
 * scheme and the bound, then WarmUp caches Gauss-Legendre nodes, weights and the modulus and
 * argument of psi at u = ix and u = 1 + ix. Price turns strike and forward into log-moneyness,
 * Integrate combines the cached values or runs the adaptive integrator, and Price assembles the
 * result. The cache is filled only in Set, so Price sees psi as it was then.
 */
using System;

using TalriTia.Maths;
using TalriTia.Maths.Integration;
using m = TalriTia.Maths.Constant;
using TalriTia.Maths.Solvers;
using TalriTia.Maths.Functions;


namespace TalriTia.ClosedForms
{
	/// <summary>
	/// Each value maps in Set to an integration type, an upper-bound rule and an integrator.
	/// </summary>
	public enum CharacteristicConfig
	{
		FastQuadrature = 0,
		AccurateQuadrature = 1,
		Adaptive = 2,
		ScaledAdaptive = 3
	}

	enum IntegralType
	{
		Quadrature = 0,
		Adaptive = 1,
	}

	public abstract class Characteristic
	{
		protected double maturity;

		public Characteristic( double maturity_ )
		{
			maturity = maturity_;
		}
		public double Maturity()
		{
			return maturity;
		}

		/// <summary>
		/// Called by WarmUp with u = 0 + ix and u = 1 + ix at each quadrature node.
		/// </summary>
		public abstract complex         Log( complex u );
		/// <summary>
		/// Used only on the adaptive path, integrated over [0, upBound]; when useJaeckel is true,
		/// upBound is 1.0.
		/// </summary>
		public abstract Function        Integrand( bool isF1, bool useJaeckel, double logMoneyness );
		/// <summary>
		/// Divides UpBoundCoefficient to give the truncation point of the integral when variables
		/// are not changed.
		/// </summary>
		public abstract double          InfinityScale();

	}
    public class CharacteristicOption
    {
        Characteristic psi; 
        Integrator integrator;

        int nInt;
        double upBound;
        /// <summary>
        /// These arrays hold one entry per quadrature node and are filled only by WarmUp.
        /// </summary>
        double[] psi01R;
        double[] psi11R;
        double[] logPsi01I;
        double[] logPsi11I;
        double[] glx;
        double[] glw;

        public CharacteristicOption( Characteristic psi_, CharacteristicConfig config = CharacteristicConfig.AccurateQuadrature)
		{
			psi = psi_;
			Set( config );
		}

		public double Price( double forward, double strike, bool isCall )
		{
			double Int1, Int2;
			// Log-moneyness: strike 110 and forward 100 give yk = ln(1.1) ≈ 0.0953.
			double yk = Math.Log( strike / forward );

			Integrate( yk, out Int1, out Int2 );

			// With I1 and I2 as the two Fourier integrals this is the put value; a call adds F −
			// K, forward put–call parity.
			double H1 = (0.5 * (strike - forward) + (forward * Int1 - strike * Int2) / Math.PI);
			return isCall ? H1 + forward - strike : H1;
		}
    
		IntegralType IntegrationType { get; set; }
		bool   ChangeVariables { get; set; }

        double UpBoundCoefficient { get; set; }

        public void Integrate( double yk, out double f1Int, out double f2Int )
		{
			if ( IntegrationType == IntegralType.Quadrature )
			{ 

				double[] IntegralF1  = new double[nInt];
				double[] IntegralF2  = new double[nInt];
				for ( int k = 0; k < nInt; ++k )
				{

					var   x  = glx[k];
					var   t1 = x * yk;

					// Modulus times sin(argument − x·yk) is the imaginary part of
					// psi(u)·e^(−ix·yk), divided by x; Gauss-Legendre nodes lie strictly inside
					// the interval, so x is never zero.
					IntegralF1[k] = psi11R[k]    * Math.Sin( logPsi11I[k]    - t1 ) / x;
					IntegralF2[k] = psi01R[k]    * Math.Sin( logPsi01I[k]    - t1 ) / x;
				}

				// The weighted sum over nodes approximates the integral over [0, upBound].
				f1Int = VectorAlgebra.InnerProduct( IntegralF1, glw );
				f2Int = VectorAlgebra.InnerProduct( IntegralF2, glw );

			}
			else // IntegrationType == IntegralType.Adaptive
			{
				// Very slow:
				Function IntegrandF1 = psi.Integrand( isF1: true, useJaeckel: ChangeVariables, logMoneyness: yk );
				Function IntegrandF2 = psi.Integrand( isF1: false, useJaeckel: ChangeVariables, logMoneyness: yk );
				f1Int = integrator.Integrate( IntegrandF1, 0.0, upBound );
				f2Int = integrator.Integrate( IntegrandF2, 0.0, upBound );
			}
		}

		public void Set( CharacteristicConfig config )
		{
			if ( config == CharacteristicConfig.FastQuadrature )
			{
				ChangeVariables = false;
				IntegrationType = IntegralType.Quadrature;
				// Both quadrature configurations truncate at 100 / InfinityScale and differ only
				// in the GaussLegendre argument.
				UpBoundCoefficient = 100;
				integrator = new GaussLegendre( 32 );
            }
            else if ( config == CharacteristicConfig.AccurateQuadrature )
            {
                ChangeVariables = false;
                IntegrationType = IntegralType.Quadrature;
                UpBoundCoefficient = 100;
                integrator = new GaussLegendre( 500 );
            }
			else if ( config == CharacteristicConfig.Adaptive )
			{
				ChangeVariables = false;
				IntegrationType = IntegralType.Adaptive;
				UpBoundCoefficient = 20;
				integrator = new GaussLobatto( 0.000001 );
			}
			else if ( config == CharacteristicConfig.ScaledAdaptive )
			{
				// UpBoundCoefficient is left unset here because the bound becomes 1.0 when
				// ChangeVariables is true.
				ChangeVariables = true;
				IntegrationType = IntegralType.Adaptive;
				integrator = new GaussLobatto( 0.000001 );
			}
			else
				throw new System.Exception( "Invalid integration configuration" );

			// The quadrature cache is built on the raw variable, so it cannot be combined with the
			// variable change.
			if ( IntegrationType == IntegralType.Quadrature && ChangeVariables )
				throw new System.Exception( "Integration mode not supported" );

			// Example: coefficient 100 and InfinityScale 0.5 give upBound = 200.
			upBound = ChangeVariables ? 1.0 : UpBoundCoefficient / psi.InfinityScale();

			// Must follow the upBound assignment, since the quadrature nodes are placed on [0,
			// upBound].
			WarmUp();
		}

		private void WarmUp()
		{
			if ( IntegrationType == IntegralType.Quadrature )
			{
				( (GaussLegendre)integrator ).Values( out glx, out glw, 0.0, upBound );
				nInt = glx.Length;

				psi01R = new double[nInt];
				psi11R = new double[nInt];
				logPsi01I = new double[nInt];
				logPsi11I = new double[nInt];

				for ( int k = 0; k < nInt; ++k )
				{
					var x = glx[k];

					complex PSI01 = psi.Log( new complex( 0.0, x ) );
					// Modulus and argument are stored apart so Integrate shifts the phase by x·yk
					// with one sine per node and no complex arithmetic.
					psi01R[k] = Math.Exp( PSI01.R() ); logPsi01I[k] = PSI01.I();

					complex PSI11 = psi.Log( new complex( 1.0, x ) );
					psi11R[k] = Math.Exp( PSI11.R() ); logPsi11I[k] = PSI11.I();
				}
			}
		}
	}
}
