using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia
{
    /// <summary>
    /// The search helpers below assume ascending order; on unsorted input the index returned is
    /// meaningless.
    /// </summary>
    public static class ArrayExtension
    {
        /// <summary>
        /// Methodd returning the first index of the list for which the boundary item
        /// list[index] is higher than the called value x.
        /// The method returns the length of the array if x is higher that all the items of the list
        /// and 0 if x is lower than any item of the list.
        /// precondition: the array list is supposed to be ordered
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        /// <remarks>
        ///- if x is lower than all items in the array, the method will return 0, 
        /// which is the first item of the array
        /// - If all items of the array are lower than x, method returns the length of the array,
        /// Otherwise (i.e. there's at least one element that is higher 
        /// - the method returns the index of the __element immediately beyond__ 
        /// that satisfies x &lt; item
        /// </remarks>
        public static int UpperBound<T>(this T[] a, T x)
        {
            // With repeated values, BinarySearch may land on any of the equal items, so the index
            // is moved to the last equal item before stepping past it.
            int iPos = Array.BinarySearch(a, x);
            while (iPos >= 0 && iPos + 1 < a.Length && Comparer<T>.Default.Compare(a[iPos + 1], x) == 0)
                iPos++;
            return GetPosition(a.Length, iPos);
            
        }

        /// <summary>
        /// Maps a BinarySearch result to the index just past x. For a = {1,3,5}: x=3 gives 2, x=4
        /// gives 2, x=6 gives 3, x=0 gives 0.
        /// </summary>
        public static int GetPosition(int count, int iPos)
        {
            // An exact hit returns the slot after the match, so an equal item counts as not higher
            // than x.
            if (iPos >= 0)
                return (iPos + 1);
            else
            {
              // The complement of a negative result is the insertion point, which lies in the
              // range 0 to count.
              iPos = ~iPos;
              if (iPos >= 0 && iPos < count)
                  return iPos;
              else
                 return iPos;
            }
        }
        
        public static T Back<T>(this T[] l)
        {
            // An empty array throws IndexOutOfRangeException.
            return l[l.Length - 1];
        }
        /// <summary>
        /// Copies the destination array into a new array
        /// Modification of this new array does not affect the source one
        /// </summary>
        /// <returns></returns>
        public static T[] Copy<T>(this T[] a)
        {
            // This is a shallow copy: for reference types both arrays point to the same elements.
            T[] b = new T[a.Length];
            a.CopyTo(b, 0);
            return b;
        }

        /// <summary>
        /// Sets all members of the array to the value
        /// </summary>
        /// <returns>the array itself so that this can chained</returns>
        public static T[] Set<T>(this T[] a, T value)
        {
            int n = a.Length;
            for (int idx = 0; idx < n; idx++)
                a[idx] = value;
            return a;
        }

        public static T[] RemoveDuplicates<T>(this T[] a)
        {
            return a.Distinct().Cast<T>().ToArray();
        }

        /// <summary>
        /// important: this method requires that the array is already sorted. In 
        /// case no explicit double comparer is provided, the comparison is done
        /// based on the implicit comparer for this type
        /// </summary>
        /// <returns></returns>
        public static Boolean Contains<T>(this T[] l, T x, out int idx)
        {
            // Requires a sorted array and uses the default comparer of T.
            idx = Array.BinarySearch(l, x);
            if (idx >= 0)
            {
                return true;
            }
            else
            {
                // On a miss idx is reset to 0, not set to the insertion point, so it must be
                // ignored when false is returned.
                idx = 0;
                return false;
            }
        }

        public static double[] Negate(this double[] a)
        {
            double[] ret = new double[a.Length];
            for (int idx = 0; idx < a.Length; ++idx)
            {
                ret[idx] = -a[idx];
            }
            return ret;
        }

        /// <summary>
        /// a's items come first, followed by b's, in a new array.
        /// </summary>
        public static T[] MergeVectors<T>(this T[] a, T[] b)
        {
            return Maths.VectorAlgebra.MergeVectors(a, b);
        }
    }

    public static class DoubleExtension
    {
        /// <summary>
        /// Values within epsilon of an item count as a hit, so UpperBound steps past a near-equal
        /// item. With epsilon 1E-6, x=2.0000001 against {1,2,3} gives 2.
        /// </summary>
        public static int UpperBound(this List<double> l, double x, double epsilon)
        {
            IComparer<double> c = new DoubleComparer(epsilon);
            int iPos = l.BinarySearch(x, c);
            while (iPos >= 0 && iPos + 1 < l.Count && c.Compare(l[iPos + 1], x) == 0)
                iPos++;
            return ArrayExtension.GetPosition(l.Count, iPos);
        }

        public static int UpperBound(this double[] a, double x, double epsilon)
        {
            IComparer<double> c = new DoubleComparer(epsilon);
            int iPos = Array.BinarySearch(a, x, c);
            while (iPos >= 0 && iPos + 1 < a.Length && c.Compare(a[iPos + 1], x) == 0)
                iPos++;
            return ArrayExtension.GetPosition(a.Length, iPos);
        }


        /// <summary>
        /// Tests whether two double values are 'Equal', i.e. if the difference
        /// between the two is smaller than the accepted epsilon threshold.
        /// </summary>
        /// <param name="epsilon">
        /// The threshold to declare two values 'Equal'.
        /// </param>
        /// <returns>
        /// True if the difference between the two given double values is
        /// below the threshold
        /// </returns>
        /// <remarks>
        /// by default the threshold ('epsilon') is 10<sup>-13</sup>
        /// </remarks>
        public static Boolean EqualTo(this double x, double y, double epsilon = 1E-13)
        {
            // The comparison is strict: a difference exactly equal to epsilon is not equal. NaN on
            // either side gives false.
            if (Math.Abs(x - y) < epsilon)
                return true;
            else
                return false;
        }

        /// <summary>
        /// remove 'duplicate' values, i.e. entries that have more or less same value
        /// </summary>
        /// <remarks>
        /// Operations always maintains the order
        /// </remarks>
        public static double[] RemoveDuplicates(this double[] a, double epsilon)
        {
            // Distinct keeps the first of each near-equal group. For example, {1.0, 1.0+5E-14,
            // 2.0} becomes {1.0, 2.0} with the default epsilon.
            return a.Distinct<double>(new DoubleEqualityComparer(epsilon)).ToArray<double>();
        }

        /// <summary>
        /// important: this method requires that the array is already sorted. In 
        /// case no explicit double comparer is provided, the comparison is done
        /// based on the implicit comparer for this type
        /// </summary>
        /// <returns></returns>
        public static Boolean Contains(this double[] l, double x, out int idx, double epsilon)
        {
            // On a miss idx is reset to 0, as in the generic version.
            idx = Array.BinarySearch(l, x, new DoubleComparer(epsilon));
            if (idx >= 0)
            {
                return true;
            }
            else
            {
                idx = 0;
                return false;
            }
        }

        public static object ToObject(this double a)
        {
            // NaN is handed out as the string "NaN"; every other value is boxed as a double.
            if (double.IsNaN(a))
                return "NaN";
            return a;
        }

        public static object[] ToObject(this double[] a)
        {
            int n = a.Length;
            object[] ret = new object[n];
            for (int idx = 0; idx < n; ++idx)
                ret[idx] = a[idx].ToObject();
            return ret;
        }
    }

    /// <summary>
    /// Treats values within epsilon as equal when ordering. A chain of values each within epsilon
    /// of the next can compare equal pairwise while the ends differ.
    /// </summary>
    public class DoubleComparer : IComparer<double>
    {
        double epsilon;
        public DoubleComparer(double epsilon_ = 1E-13)
        {
            this.epsilon = epsilon_;
        }
        int IComparer<double>.Compare(double x, double y)
        {
            // x is less only when it is below y by more than epsilon. With epsilon 1E-13, 1.0 and
            // 1.0+5E-14 compare as 0.
            if (x < y - epsilon)
                return -1;
            else if (x > y + epsilon)
                return 1;
            else
                return 0;
        }
    }

    public class DoubleEqualityComparer : IEqualityComparer<double>
    {
        double epsilon;
        public DoubleEqualityComparer(double epsilon_ = 1E-13)
        {
            this.epsilon = epsilon_;
        }
        public Boolean Equals(double b1, double b2)
        {
            if (b1.EqualTo(b2, epsilon))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Epsilon equality is not compatible with a value-based hash, so every value shares one
        /// bucket. Distinct then compares each item with every item already kept.
        /// </summary>
        public int GetHashCode(double bx)
        {
            return 0;
        }
    }

    public static class ListExtension
    {
        /// <summary>
        /// Methodd returning the first index of the list for which the boundary item
        /// list[index] is higher than the called value x.
        /// The method returns the number of items if x is higher that all the items of the list
        /// and 0 if x is lower than any item of the list.
        /// precondition: the array list is supposed to be ordered
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        /// <remarks>
        ///- if x is lower than all items in the array, the method will return 0, 
        /// which is the first item of the array
        /// - If all items of the array are lower than x, method returns the number of items,
        /// Otherwise (i.e. there's at least one element that is higher 
        /// - the method returns the index of the __element immediately beyond__ 
        /// that satisfies x &lt; item
        /// </remarks>
        public static int UpperBound<T>(this List<T> l, T x)
        {
            int iPos = l.BinarySearch(x);
            while (iPos >= 0 && iPos + 1 < l.Count && Comparer<T>.Default.Compare(l[iPos + 1], x) == 0)
                iPos++;
            return ArrayExtension.GetPosition(l.Count, iPos);
        }
        public static T Back<T>(this List<T> l)
        {
            return l[l.Count - 1];
        }

        /// <summary>
        /// important: this method requires that the array is already sorted. In 
        /// case no explicit double comparer is provided, the comparison is done
        /// based on the implicit comparer for this type
        /// </summary>
        /// <returns></returns>
        public static Boolean Contains<T>(this List<T> l, T x, out int idx)
        {
            // The list must be sorted; on a miss idx is 0 rather than the insertion point.
            idx = l.BinarySearch(x);
            if (idx >= 0)
            {
                return true;
            }
            else
            {
                idx = 0;
                return false;
            }
        }
    }

    public static class NestedArrayExtension
    {
        /// <summary>
        /// Copies the destination array into a new array
        /// Modification of this new array does not affect the source one
        /// </summary>
        /// <returns></returns>
        public static T[][] Copy<T>(this T[][] a)
        {
            int n = a.Length;
            T[][] a1 =  new T[n][];
            // Each row is copied separately, so rows of the result share no arrays with the
            // source, though reference elements are still shared.
            for (int idx = 0; idx < n; ++idx)
                a1[idx] = a[idx].Copy();
            return a1;
        }

        /// <summary>
        /// Replaces every row with a new default-filled array, discarding any previous contents.
        /// </summary>
        public static T[][] SetSize<T>(this T[][] a, int size)
        {
            int n = a.Length;
            for (int idx = 0; idx < n; ++idx)
                a[idx] = new T[size];
            return a;
        }

        public static T[][] Set<T>(this T[][] a, T[] value)
        {
            int n = a.Length;
            for (int idx = 0; idx < n; ++idx)
                a[idx] = value.Copy();
            return a;
        }

        /// <summary>
        /// Every row must already be allocated; a null row throws.
        /// </summary>
        public static T[][] Set<T>(this T[][] a, T value)
        {
            int n = a.Length;
            for (int idx = 0; idx < n; ++idx)
            {
                int m = a[idx].Length;
                for (int jdx = 0; jdx < m; ++jdx)
                    a[idx][jdx] = value;
            }
            return a;
        }

        public static T[][][] SetSize<T>(this T[][][] a, int size2, int size3)
        {
            int n = a.Length;
            for (int idx = 0; idx < n; ++idx)
                a[idx] = new T[size2][].SetSize(size3);
            return a;
        }
    }
    public static class StringExtension
    {
        public static Boolean Contains(this String[] l, String x)
        {
            int i = 0;
            // i is discarded; only the found flag is needed.
            return l.Find(x, out i);
        }

        public static Boolean Find(this String[] l, String x, out int idx)
        {
            Boolean ret = false;
            // idx stays -1 when x is null or not present.
            idx = -1;
            if (x != null)
            {
                // The loop does not stop at a match, so idx ends at the last matching position.
                for (int idx0 = 0; idx0 < l.Length; ++idx0)
                {
                    if (x == l[idx0])
                    {
                        ret = true;
                        idx = idx0;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// trunccates a string from start for given number of characters
        /// In case, there are not enough characters after 'start',  
        /// the remainder string is returned
        /// </summary>
        /// <returns></returns>
        public static String Truncate(this String s, int start, int length)
        {
            if (start + length <= s.Length)
                return s.Substring(start, length);
            else
                return s.Substring(start, s.Length - start);
        }

        /// <summary>
        /// converts the string into a bool variable. The recognized strings are
        /// True/true and False/false
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Boolean ToBool(this String s)
        {
            // The match is case-insensitive, so "tRuE" is accepted. Any other text, including an
            // empty string, throws.
            String up = s.ToUpper();
            if (up == "TRUE")
                return true;
            else if (up== "FALSE")
                return false;
            else
                throw new NotImplementedException("Boolean string not recognized");
        }
    }
}
