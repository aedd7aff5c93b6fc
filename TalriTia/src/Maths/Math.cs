/*
 * Small numeric helpers: a sign function that treats zero as positive, a sign-transfer, a
 * three-value shift and a generic swap.
 */
using System;

namespace TalriTia.Maths
{
	/// <summary>
	/// Description of Math.
	/// </summary>
	public class MathTools
	{
		public static double Sign(double a)
		{
		    return a>=0 ? 1 : -1;
		}
	}
	
	public class NumericalRecipes
	{
		public static double SIGN(double a, double b)
		{
			// Returns |a| with the sign of b, where b = 0 counts as positive; e.g. SIGN(-3, 2) = 3
			// and SIGN(3, -0.5) = -3.
			return b >= 0.0 ? (a >= 0.0 ? a : -a) : (a >= 0.0 ? -a : a);
		}
		
		public static void shft3(ref double a, ref double b, ref double c, double d)
		{
			a = b;
			b = c;
			c = d;
		}
		
		public static void SWAP<T>(ref T a, ref T b)
		{
			T tmp = a;
			a = b;
			b = tmp;
		}
	}
}
