using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace TalriTia
{
    /// <summary>
    /// A calendar day held as its serial number: 1 is 31/12/1899 and 25569 is 01/01/1970, so
    /// Date(0) is 30/12/1899. Its text form is "dd/MM/yyyy"; in XML it is stored as the serial
    /// number, which is what DataBaseXml.GetQuote matches against.
    /// </summary>
    [TypeConverter(typeof(TextConverter<Date>))]
    public class Date : IXmlSerializable, IComparable, IComparable<Date>
    {
        private static readonly DateTime origin = new DateTime(1899, 12, 30);
        private int serial;

        public Date() { }

        public Date(int serialNumber)
        {
            serial = serialNumber;
        }

        public Date(DateTime d)
        {
            serial = (d.Date - origin).Days;
        }

        private Date(int day, int month, int year)
            : this(new DateTime(year, month, day))
        {
        }

        /// <summary>
        /// Reads "28/09/2012"; one-digit days and months are also accepted.
        /// </summary>
        public Date(string date)
            : this(DateTime.ParseExact(date.Trim(), new[] { "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None))
        {
        }

        public int serialNumber()
        {
            return serial;
        }

        private DateTime dateTime()
        {
            return origin.AddDays(serial);
        }

        public int Day => dateTime().Day;
        public int Month => dateTime().Month;
        public int Year => dateTime().Year;
        public DayOfWeek DayOfWeek => dateTime().DayOfWeek;
        public int DayOfYear => dateTime().DayOfYear;

        public Date Clone()
        {
            return new Date(serial);
        }

        public Date Copy()
        {
            return new Date(serial);
        }

        public override string ToString()
        {
            return dateTime().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The IMM date on dayOfMonth in a month whose number is a multiple of months (3 gives
        /// March, June, September and December; counted on from year 0 for longer steps). With next false it is the latest one on or before this date,
        /// with next true the earliest one on or after it.
        /// </summary>
        public Date IMMDate(int dayOfMonth, int months, bool next)
        {
            int step = next ? 1 : -1;
            int y = Year, m = Month;
            while (true)
            {
                if ((12 * y + m) % months == 0)
                {
                    var d = new Date(Math.Min(dayOfMonth, DateTime.DaysInMonth(y, m)), m, y);
                    if (next ? d >= this : d <= this)
                        return d;
                }
                m += step;
                if (m > 12) { m = 1; y++; }
                if (m < 1) { m = 12; y--; }
            }
        }

        public static Date endOfMonth(Date d)
        {
            int y = d.Year, m = d.Month;
            return new Date(DateTime.DaysInMonth(y, m), m, y);
        }

        public static bool isEndOfMonth(Date d)
        {
            return d.Day == DateTime.DaysInMonth(d.Year, d.Month);
        }

        /// <summary>
        /// The nth given weekday of the month, e.g. the third Wednesday.
        /// </summary>
        public static Date nthWeekday(int nth, DayOfWeek dayOfWeek, int month, int year)
        {
            var first = new DateTime(year, month, 1);
            int skip = ((int)dayOfWeek - (int)first.DayOfWeek + 7) % 7;
            return new Date(first.AddDays(skip + 7 * (nth - 1)));
        }

        /// <summary>
        /// Months and years keep the day of month, clipped to the length of the target month.
        /// </summary>
        private Date advance(int n, TimeUnit units)
        {
            switch (units)
            {
                case TimeUnit.Days: return new Date(serial + n);
                case TimeUnit.Weeks: return new Date(serial + 7 * n);
                case TimeUnit.Months: return new Date(dateTime().AddMonths(n));
                default: return new Date(dateTime().AddYears(n));
            }
        }

        public static Date operator +(Date d, int days) { return new Date(d.serial + days); }
        public static Date operator -(Date d, int days) { return new Date(d.serial - days); }
        public static Date operator +(Date d, Period p) { return d.advance(p.length(), p.units()); }
        public static Date operator -(Date d, Period p) { return d.advance(-p.length(), p.units()); }

        /// <summary>
        /// The number of days from d2 to d1.
        /// </summary>
        public static int operator -(Date d1, Date d2) { return d1.serial - d2.serial; }

        public static bool operator ==(Date d1, Date d2)
        {
            if (ReferenceEquals(d1, null) || ReferenceEquals(d2, null))
                return ReferenceEquals(d1, d2);
            return d1.serial == d2.serial;
        }

        public static bool operator !=(Date d1, Date d2) { return !(d1 == d2); }
        public static bool operator <(Date d1, Date d2) { return d1.serial < d2.serial; }
        public static bool operator <=(Date d1, Date d2) { return d1.serial <= d2.serial; }
        public static bool operator >(Date d1, Date d2) { return d1.serial > d2.serial; }
        public static bool operator >=(Date d1, Date d2) { return d1.serial >= d2.serial; }

        public static explicit operator DateTime(Date d) { return d.dateTime(); }

        public override bool Equals(object o)
        {
            return o is Date d && d.serial == serial;
        }

        public override int GetHashCode()
        {
            return serial;
        }

        public int CompareTo(Date other)
        {
            return serial.CompareTo(other.serial);
        }

        public int CompareTo(object o)
        {
            return CompareTo((Date)o);
        }

        // IXmlSerializable methods
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(serial.ToString(CultureInfo.InvariantCulture));
        }

        public void ReadXml(XmlReader reader)
        {
            serial = int.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
        }

        public System.Xml.Schema.XmlSchema GetSchema() { return null; }
    }

    /// <summary>
    /// Reads a T from its text form ("28/09/2012" for a Date, "3M" for a Period) through T's
    /// constructor from a string, so a bound text box or grid cell can set one.
    /// </summary>
    public class TextConverter<T> : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string s ? Activator.CreateInstance(typeof(T), s) : base.ConvertFrom(context, culture, value);
        }
    }
}
