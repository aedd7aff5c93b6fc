/*
 * Represents signed time spans in days, weeks, months or years and gives them text parsing,
 * arithmetic, ordering and equality. Days and weeks form one family counted in days; months and
 * years form another counted in months. Addition stays within a family. Comparison is exact inside
 * a family and goes by approximate year fraction across families. Equality and hashing both rest
 * on that comparison, so 12M and 1Y are equal and hash alike. A binary-search helper and a
 * comparer let sorted Period arrays be searched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace TalriTia
{ 
    /// <summary>
    /// A length of time such as "3M" or "-1D": a signed count of days, weeks, months or years.
    /// In XML it is stored as that text.
    /// </summary>
    [TypeConverter(typeof(TextConverter<Period>))]
    public class Period : IXmlSerializable
    {
        private int length_;
        private TimeUnit units_;

        /// <summary>
        /// XML serialization needs this constructor, since it builds the object and then calls
        /// ReadXml; until then the length is 0 and the unit is TimeUnit's default.
        /// </summary>
        public Period() { }

        public Period(int n, TimeUnit units)
        {
            length_ = n;
            units_ = units;
        }

        /// <summary>
        /// Reads a signed whole number followed by D, W, M or Y (either case), e.g. "6M", "-1D".
        /// </summary>
        public Period(string period)
        {
            Set(period);
        }

        private void Set(string period)
        {
            string s = period.Trim();
            // The number is parsed before the unit is checked, so "M" or an empty string throws
            // here, and only text such as "6X" reaches the "Invalid period" error.
            length_ = int.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture);
            switch (char.ToUpperInvariant(s[s.Length - 1]))
            {
                case 'D': units_ = TimeUnit.Days; break;
                case 'W': units_ = TimeUnit.Weeks; break;
                case 'M': units_ = TimeUnit.Months; break;
                case 'Y': units_ = TimeUnit.Years; break;
                default: throw new Exception("Invalid period: " + period);
            }
        }

        public int length() { return length_; }
        public TimeUnit units() { return units_; }

        /// <summary>
        /// Years: 6M gives 0.5, 1W gives 7/365 and 1D gives 1/365.
        /// </summary>
        public double YearFraction()
        {
            switch (units_)
            {
                case TimeUnit.Days: return length_ / 365.0;
                case TimeUnit.Weeks: return 7 * length_ / 365.0;
                case TimeUnit.Months: return length_ / 12.0;
                // Years, and any other unit, return the length itself; for example, 2Y gives 2.
                default: return length_;
            }
        }

        public override string ToString()
        {
            // The letter is picked by the TimeUnit's integer value, so this needs Days, Weeks,
            // Months and Years to be 0 to 3 in that order; the output, such as "-1D", parses back
            // through the string constructor.
            return length_.ToString(CultureInfo.InvariantCulture) + "DWMY"[(int)units_];
        }

        // Days and weeks are both counted in days, months and years both in months.
        private bool inDays() { return units_ == TimeUnit.Days || units_ == TimeUnit.Weeks; }
        /// <summary>
        /// Converts to the family's base unit: 2W gives 14 and 3Y gives 36, while days and months
        /// stay as they are.
        /// </summary>
        private int count() { return units_ == TimeUnit.Weeks ? 7 * length_ : units_ == TimeUnit.Years ? 12 * length_ : length_; }

        public static Period operator +(Period p1, Period p2)
        {
            if (p1.units_ == p2.units_)
                return new Period(p1.length_ + p2.length_, p1.units_);
            // The zero checks come before the family check, so 0M + 5D gives 5D rather than
            // throwing.
            if (p1.length_ == 0)
                return new Period(p2.length_, p2.units_);
            if (p2.length_ == 0)
                return new Period(p1.length_, p1.units_);
            if (p1.inDays() != p2.inDays())
                throw new Exception("Cannot add " + p1 + " and " + p2);
            // Mixed units within one family are added in the base unit: 1Y + 6M gives 18M and 1W +
            // 3D gives 10D, while 1M + 1D throws above.
            return new Period(p1.count() + p2.count(), p1.inDays() ? TimeUnit.Days : TimeUnit.Months);
        }

        public static Period operator -(Period p)
        {
            return new Period(-p.length_, p.units_);
        }

        public static Period operator -(Period p1, Period p2)
        {
            // Subtraction adds the negation; for example, 1Y - 6M becomes 1Y + -6M, which is 6M.
            return p1 + (-p2);
        }

        /// <summary>
        /// Periods counted in the same way compare exactly (12M equals 1Y); otherwise they compare
        /// by YearFraction.
        /// </summary>
        private static int Compare(Period p1, Period p2)
        {
            if (p1.inDays() == p2.inDays())
                return p1.count().CompareTo(p2.count());
            // Across families the comparison is approximate: 1M is 1/12 ≈ 0.0833 and 30D is 30/365
            // ≈ 0.0822, so 1M > 30D.
            return p1.YearFraction().CompareTo(p2.YearFraction());
        }

        public static bool operator <(Period p1, Period p2) { return Compare(p1, p2) < 0; }
        public static bool operator <=(Period p1, Period p2) { return Compare(p1, p2) <= 0; }
        public static bool operator >(Period p1, Period p2) { return Compare(p1, p2) > 0; }
        public static bool operator >=(Period p1, Period p2) { return Compare(p1, p2) >= 0; }

        public static bool operator ==(Period p1, Period p2)
        {
            // Two nulls are equal and a null never equals a non-null Period, so Compare is never
            // reached with null.
            if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null))
                return ReferenceEquals(p1, p2);
            return Compare(p1, p2) == 0;
        }

        public static bool operator !=(Period p1, Period p2) { return !(p1 == p2); }

        public override bool Equals(object o)
        {
            return o is Period p && this == p;
        }

        public override int GetHashCode()
        {
            // Equal periods share a YearFraction: within a family equality means equal counts, and
            // 1Y and 12M both give 1.0, so the hash agrees with ==.
            return YearFraction().GetHashCode();
        }

        // IXmlSerializable methods
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(ToString());
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadElementContentAsString consumes the whole element, and its text is parsed as in
            // the string constructor.
            Set(reader.ReadElementContentAsString());
        }

        public System.Xml.Schema.XmlSchema GetSchema() { return null; }
    }

    public static class PeriodExtension
    {
        public static int UpperPeriod(this Period[] a, Period x)
        {
            // The array must be sorted ascending under PeriodComparer; BinarySearch returns the
            // match index or the bitwise complement of the insertion point, which GetPosition
            // turns into the result.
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
            // Goes through the operators, so same-family periods compare exactly and mixed ones by
            // year fraction; periods equal under == give 0.
            if (x < y) return -1;
            if (x > y) return 1;
            return 0;
        }
    }
}
