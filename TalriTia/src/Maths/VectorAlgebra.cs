/*
 * Static helpers on double arrays: short-vector builders, inner product, scaling, a matrix-vector
 * product, affine sum, difference, Euclidean norm, reversal, slicing and concatenation. Several
 * build new arrays through out parameters, while the matrix product fills the caller's array z.
 */
using System;
using System.Collections.Generic;

namespace TalriTia.Maths
{
	/// <summary>
	/// Description of VectorAlgebra.
	/// </summary>
	public class VectorAlgebra
	{
		public static double[] MakeVector(double x)
		{
			return new double[] { x };
		}
		public static double[] MakeVector(double x, double y)
		{
			return new double[] { x, y };
		}

		public static double[] MakeVector(double x, double y, double z)
		{
			return new double[] { x, y, z };
		}

		public static double InnerProduct(double[] x, double[] y)
		{
			double ret = 0.0;
			// The length comes from x alone, so y must be at least as long; any extra entries of y
			// are ignored.
			int vecLength = x.Length;

			for (int i = 0; i < vecLength; i++)
			{
				ret += x[i] * y[i];
			}

			return ret;
		}

		public static void Mult(double alpha, double[] x, out double[] y)
		{
			int vecLength = x.Length;
			y = new double[vecLength];
			for (int i = 0; i < vecLength; i++)
			{
				y[i] = alpha * x[i];
			}
		}


		public static void Mult(double[][] x, double[] y, ref double[] z)
		{
			// The row count is taken from y's length, so x needs at least that many rows and z
			// must already be allocated to that size; each z[j] is row j dotted with y.
			int veclength = y.Length;

			for (int j = 0; j < veclength; j++)
			{ // breake up x by row x[i], for i = 0 ... (dim - 1)
				z[j] = InnerProduct(x[j], y);
			}
		}

		/// <summary>
		/// Computes r = a + k·b element by element; e.g. a = {1, 2}, b = {3, 4}, k = 0.5 gives
		/// {2.5, 4}.
		/// </summary>
		public static void AffineSum(double[] a, double[] b, double k, out double[] r)
		{
			int vecLength = a.Length;
			r = new double[vecLength];
			for (int i = 0; i < vecLength; i++)
			r[i] = a[i] + k * b[i];	
		}

		public static void Diff(double[] a, double[] b, out double[] r)
		{
			int vecLength = a.Length;
			r = new double[vecLength];
			for (int i = 0; i < vecLength; i++)
			r[i] = a[i] - b[i];	
		}
		
		public static double Norm(double[] r)
		{
			int vecLength = r.Length;
			double norm = 0.0;
			for (int i = 0; i < vecLength; i++)
				norm += Math.Pow(r[i],2.0);	

			norm = Math.Sqrt(norm);
			return norm;
		}
		
		public static void ReverseVector(out double[] y, double[] x)
		{
			int size = x.Length;
			y = new double[size];
			for (int i = 0; i < size; i++)
				y[i] = x[size-1-i];
		}

        /// <summary>
        /// Copies length items starting at position; it throws if position + length runs past the
        /// end, and length 0 gives an empty array.
        /// </summary>
        public static T[] SubVector<T>(T[] original, int position, int length)
        {
            List<T> tmp = new List<T>();
            for (int i = 0; i < length; i++)
                tmp.Add(original[position + i]);
            return tmp.ToArray();
        }

		public static T[] MergeVectors<T>(T[] v1, T[] v2)
		{
			int s = v1.Length;
			T[] merged = new T[s+v2.Length];
			v1.CopyTo(merged, 0);
			v2.CopyTo(merged, s);
			return merged;
		}
	}
}
