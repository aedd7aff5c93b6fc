using System;
using System.Collections.Generic;

namespace TalriTia
{ 
    public static class PeriodExtension
    {
        /// <summary>
        /// The array must be sorted ascending under PeriodComparer, or the binary search result is
        /// unreliable.
        /// </summary>
        public static int UpperPeriod(this Period[] a, Period x)
        {
            int n = Array.BinarySearch(a, x, new PeriodComparer());
            return ArrayExtension.GetPosition(a.Length, n); 
        }
    }

    // Comparer for Periods
    /// \ingroup DateTime
    public class PeriodComparer : IComparer<Period>
    {
        int IComparer<Period>.Compare(Period x, Period y)
        {
            if (x < y) return -1;
            if (x > y) return 1;
            return 0;
        }
    }
}
