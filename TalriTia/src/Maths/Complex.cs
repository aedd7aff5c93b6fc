using System;

namespace TalriTia.Maths
{
	/*
	 * Complex
	 * 
	 * This class implements complex numbers. Complex numbers fit into many mathematical theorems
	 * where real numbers do not. It's sort of like how real numbers are an extension of rational
	 * numbers, imaginary numbers are an extension of real numbers.  In this class we will represent
	 * a complex number as a pair of doubles.  As a point (r,i) where r is the real part of a complex
	 * number, and i is the imaginary part.  The operations where defined through there definitions,
	 * as outlined in Numerical Methods for Physics second addition, by Alejandro L. Garcia
	 * 
	 * Revisions: March 12, 2013
	 * Some of the arguments for the complex number functions where ints, I want to remove all
	 * such operations as they can lead to undesireable results.
	 */
	public class complex
	{
		//This program will not work unless |z| > epsilon, for z != 0
		private const double eps = 1e-15;
		
		//Our defined class values
		private double r, i; //A complex number is the pair ( r, i ) where r is the real part of the number and i is the imaginary part
		/// <summary>
		/// These are cached on first use. That is valid only because r and i never change after
		/// construction.
		/// </summary>
		private double m, arg; //Magnitude and argument of the complex number
		private bool modCalculated, argCalculated;

		public complex (double r_, double i_)
		{
			r = r_;
			i = i_;
		}

		public double R()
		{
			return r;
		}
		
		public double I() 
		{
			return i;
		}

		public double Mod()
		{
			if (!modCalculated)
			{
				m = Math.Sqrt(Math.Pow(r,2)+Math.Pow(i,2));
				modCalculated = true;
			}
			return m;
		}
		
		/*
		 * Arg returns the angle the value makes with the [-Pi,Pi] line, its like the phase of the complex number.
		 */
		public double Arg()
		{
			if (!argCalculated)
			{
                // A real part within eps of zero gives +-pi/2, and zero itself throws.
                if (r.EqualTo(0.0, eps))
                {
                    if (i > eps)
                        arg = Math.PI / 2;
                    else if (i < -eps)
                        arg = -Math.PI / 2;
                    else
                        throw new Exception("Arg of 0 is undefined");
                }
                else
                {
                    // Atan only covers (-pi/2, pi/2), so the left half-plane is shifted by pi. For
                    // (-1, 1): -pi/4 + pi = 3pi/4. The negative real axis gives -pi.
                    arg = Math.Atan(i / r); //Find arg tan, if we are in quad 2 or 3, composit with pi

                    if (r < -eps)
                        if (i > eps)
                            arg += Math.PI;
                        else if (i < -eps)
                            arg -= Math.PI;
                        else
                            arg = -Math.PI;
                }
				argCalculated = true;
			}
				
			return arg;
		}
		
		/// <summary>
		/// Principal root with non-negative imaginary part. A real negative input gives (0,
		/// sqrt(-a)). Otherwise y = sqrt((|A| - a)/2) and x = b/(2y). For 3+4i: y = 1 and x = 2,
		/// giving 2+i.
		/// </summary>
		public static complex Sqrt(complex A)
		{
			double a = A.R();
			double b = A.I();
			
			//First calculate if the imaginary part of the comples number is zero.....just because...
			if (b.EqualTo(0.0, eps))
            {
                double real, imag;
                // Now see if the real part is positive
                if (a > 0.0 || a == 0.0)
                {
                    real = Math.Sqrt(a);
                    imag = 0.0;
                }
                else // or negative
                {
                    real = 0.0;
                    imag = Math.Sqrt(-a);
                }
                return new complex(real, imag);
            }
			else
			{
				double p = Math.Pow(a, 2) + Math.Pow(b, 2);
				
				double x, y;
				if (a > 0.0)
				{
					// Positive a: take x from |A| + a to avoid cancellation, keeping y >= 0.
					x = Math.Sign(b) * Math.Sqrt(0.5 * (a + Math.Sqrt(p)));
					y = 0.5 * b / x;
				}
				else
				{
					y = Math.Sqrt(0.5 * (-a + Math.Sqrt(p)));
					// b is nonzero here, so |A| > a and y > 0, and the division is defined.
					x = 0.5 * b / y;
				}
				return new complex(x, y);
			}
		}
		
		public static complex Log(complex A)
		{
            // Zero within eps throws, because Arg of zero also throws.
            if (A.R().EqualTo(0.0, eps) && A.I().EqualTo(0.0, eps))
            {
                throw new Exception("Log of 0 is undefined");
            }
            else
                return new complex(Math.Log(A.Mod()), A.Arg());
		}
		
		public static complex Exp(complex A)
		{
			double p = Math.Exp(A.R());
			double h = A.I();
			return new complex( p * Math.Cos(h), p * Math.Sin(h));
		}
		
		public static complex Square(complex A)
		{
			double a = A.R();
			double b = A.I();
			return new complex(Math.Pow(a, 2) - Math.Pow(b, 2), 2 * a * b);
		}
		
		/// <summary>
		/// Scales the conjugate by 1/|A|^2, so A must be nonzero.
		/// </summary>
		public static complex Inverse(complex A)
		{
			double m = Math.Pow(A.Mod(), 2);
			return new complex(A.R() / m, -A.I() / m);
		}
		
		public static complex Conjugate(complex A)
		{
			return new complex(A.R(), - A.I());
		}

		// /======================================================================\
		// | Behold the Madness, The Basic Arithemtic Operations of Complex Numbers |
		// \======================================================================/

		public static complex operator /(double r, complex B)
		{
			complex a = r * complex.Inverse(B);
			return new complex(a.R(), a.I());
		}



		public static complex operator /(complex A, double r)
		{
			return new complex(A.R() / r, A.I() / r);
		}



		public static complex operator /(complex A, complex B)
		{
			complex a = A * complex.Inverse(B);
			return new complex(a.R(), a.I());
		}



		public static complex operator *(complex B, double r)
		{
			return new complex(r * B.R(), r * B.I());
		}



		public static complex operator *(double r, complex B)
		{
			return new complex(r * B.R(), r * B.I());
		}



		public static complex operator *(complex A, complex B)
		{
			double r = A.R() * B.R() - A.I() * B.I();
			double i = A.R() * B.I() + A.I() * B.R();
			return new complex(r, i);
		}



		public static complex operator -(complex B, double r)
		{
			// Written as -r + B so only the addition operators do the arithmetic.
			return -r + B;
		}



		public static complex operator -(double r, complex B)
		{
			return r + -(B);
		}



		public static complex operator -(complex A, complex B)
		{
			return (A) + (-(B));
		}



		public static complex operator -(complex A)
		{
			return new complex(- A.R(), - A.I());
		}



		public static complex operator +(complex p2, double r)
		{
			return new complex(r + p2.R(), p2.I());
		}

		public static complex operator +(double r, complex p2)
		{
			return new complex(r + p2.R(), p2.I());
		}

		public static complex operator +(complex p1, complex p2)
		{
			return new complex(p1.R() + p2.R(), p1.I() + p2.I());
		}
	}
}
