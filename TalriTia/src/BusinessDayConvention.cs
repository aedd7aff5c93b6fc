/*
 * Stores a business-day adjustment rule both as the text it was given and as a parsed enum value.
 * The constructor, the Text setter and ReadXml keep the two in step, and each of them parses
 * through StringToBusinessDayConvention, which throws on unknown text. WriteXml writes the stored
 * text back out, so a spaced spelling such as "Modified Following" round-trips unchanged. The same
 * file defines an Australian calendar whose shared private implementation decides business days
 * from weekends, fixed-date holidays, holidays moved to a weekday, and offsets from Easter Monday.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace TalriTia
{
    public class BusinessDayConvention : IXmlSerializable
    {
        public enum BSDType { Following, ModifiedFollowing, Preceding, ModifiedPreceding, Unadjusted };  // defines how to bring a non-business day into a business day
        /// <summary>
        /// Parsed value; it is only assigned together with bsdString, from that same text.
        /// </summary>
        BSDType bsd;
        String bsdString;

        /// <summary>
        /// Needed for XML deserialization. Until Text or ReadXml runs, the text stays null and the
        /// type holds the enum default, Following.
        /// </summary>
        public BusinessDayConvention() { }

        public String Text
        {
            get { return bsdString; }
            set { bsdString = value; bsd = StringToBusinessDayConvention(value); }
        }

        public BusinessDayConvention(String bsdType)
        {
            // Parsing runs first, so unknown text throws before either field is set.
            bsd = StringToBusinessDayConvention(bsdType);
            bsdString = bsdType;
        }

        public BSDType Type()
        {
            return bsd;
        }

        /// <summary>
        /// Matches are exact and case-sensitive. Only the two modified rules also accept a spaced
        /// spelling, and any other text, including null, throws.
        /// </summary>
        BSDType StringToBusinessDayConvention(String bsdType)
        {
            if (bsdType == "Following") return BSDType.Following;
            else if (bsdType == "ModifiedFollowing" || bsdType == "Modified Following") return BSDType.ModifiedFollowing;
            else if (bsdType == "Preceding") return BSDType.Preceding;
            else if (bsdType == "ModifiedPreceding" || bsdType == "Modified Preceding") return BSDType.ModifiedPreceding;
            else if (bsdType == "Unadjusted") return BSDType.Unadjusted;
            else throw new Exception("Undefined business day convention.");
        }

        /// <summary>
        /// XML Serialization
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Writes the raw text rather than the enum name, which keeps the caller's spelling.
            writer.WriteString(bsdString);
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the element's content and moves the reader past the element.
            bsdString = reader.ReadElementContentAsString();
            bsd = StringToBusinessDayConvention(bsdString);
        }

        public System.Xml.Schema.XmlSchema GetSchema() { return null; }
    }

    public class Australia : Calendar
    {
        /// <summary>
        /// Holds no per-instance state, so every Australia calendar shares this one instance.
        /// </summary>
        private sealed class Impl : WesternImpl
        {
            private Impl() { }

            public static readonly Impl Singleton = new Impl();

            public override String name()
            {
                return "Australia";
            }

            public override bool isBusinessDay(Date date)
            {
                var w = date.DayOfWeek;
                var d = date.Day;
                var dd = date.DayOfYear;
                var m = date.Month;
                var y = date.Year;
                // The day-of-year of Easter Monday. Good Friday is three days earlier: if em is
                // 100, then days 97 and 100 are both holidays.
                var em = easterMonday(y);
                // Moved holidays are caught by date plus weekday. For example, a Christmas on
                // Saturday makes Monday the 27th a holiday, and Boxing Day then moves to Tuesday
                // the 28th.
                if (isWeekend(w)
                    // New Year's Day
                    || (d == 1 && m == (int)Month.January)
                    // Australia Day (Monday if Saturday or Sunday)
                    || ((d == 26 || ((d == 27 || d == 28) && w == DayOfWeek.Monday)) && m == (int)Month.January)
                    // Good Friday and/or Easter Monday
                    || (dd == em - 3 || dd == em)
                    // ANZAC Day
                    || ((d == 25 || (d == 26 && w == DayOfWeek.Monday)) && m == (int)Month.April)
                    // Queen's Birthday (second Monday in June)
                    || ((d > 7 && d <= 14) && w == DayOfWeek.Monday && m == (int)Month.June)
                    // Labour Day (first Monday in August)
                    || (d <= 7 && w == DayOfWeek.Monday && m == (int)Month.August)
                    // Labour Day (first Monday in October)
                    || (d <= 7 && w == DayOfWeek.Monday && m == (int)Month.October)
                    // Christmas (Monday or Tuesday if Saturday or Sunday)
                    || ((d == 25 || (d == 27 && (w == DayOfWeek.Monday || w == DayOfWeek.Tuesday))) && m == (int)Month.December)
                    // Boxing Day (Monday or Tuesday if Saturday or Sunday)
                    || ((d == 26 || (d == 28 && (w == DayOfWeek.Monday || w == DayOfWeek.Tuesday))) && m == (int)Month.December))
                    return false;

                return true;
            }

        }

        public Australia()
            : base(Impl.Singleton)
        {
        }
    }
}
