/*
 * Converts between text codes and months, weekdays, time units and object categories, and back.
 * Every method throws a plain Exception when its input matches none of its cases.
 */
using System;

namespace TalriTia
{
    public class Converter
    {
        /// <summary>
        /// Both null and false give "FALSE".
        /// </summary>
        public static String BoolToString(Boolean? b)
        {
            if (b == true) return "TRUE";
            return "FALSE";
        }

        /// <summary>
        /// Input is upper-cased first, so "jan" and "Jan" both give 1. Only three-letter
        /// abbreviations are accepted, and null input fails inside ToUpper.
        /// </summary>
        public static int StringToIntMonth(String month)
        {
            var m = month.ToUpper();
            if (m == "JAN") return 1;
            if (m == "FEB") return 2;
            if (m == "MAR") return 3;
            if (m == "APR") return 4;
            if (m == "MAY") return 5;
            if (m == "JUN") return 6;
            if (m == "JUL") return 7;
            if (m == "AUG") return 8;
            if (m == "SEP") return 9;
            if (m == "OCT") return 10;
            if (m == "NOV") return 11;
            if (m == "DEC") return 12;
            throw new Exception("Undefined month");
        }

        /// <summary>
        /// The inverse of StringToIntMonth: 1 to 12 map to upper-case abbreviations, and any other
        /// number throws.
        /// </summary>
        public static String IntMonthToString(int m)
        {
            if (m == 1) return "JAN";
            if (m == 2) return "FEB";
            if (m == 3) return "MAR";
            if (m == 4) return "APR";
            if (m == 5) return "MAY";
            if (m == 6) return "JUN";
            if (m == 7) return "JUL";
            if (m == 8) return "AUG";
            if (m == 9) return "SEP";
            if (m == 10) return "OCT";
            if (m == 11) return "NOV";
            if (m == 12) return "DEC";
            throw new Exception("Undefined month");
        }

        /// <summary>
        /// Matching ignores case and accepts the full name or the three-letter form, so "fri" and
        /// "Friday" both give Friday.
        /// </summary>
        public static DayOfWeek StringToDayOfWeek(String dayOfWeek)
        {
            var str = dayOfWeek.ToUpper();
            if (str == "MONDAY" || str == "MON") return DayOfWeek.Monday;
            if (str == "TUESDAY" || str == "TUE") return DayOfWeek.Tuesday;
            if (str == "WEDNESDAY" || str == "WED") return DayOfWeek.Wednesday;
            if (str == "THURSDAY" || str == "THU") return DayOfWeek.Thursday;
            if (str == "FRIDAY" || str == "FRI") return DayOfWeek.Friday;
            if (str == "SATURDAY" || str == "SAT") return DayOfWeek.Saturday;
            if (str == "SUNDAY" || str == "SUN") return DayOfWeek.Sunday;
            throw new Exception("Undefined day string");
        }

        /// <summary>
        /// Gives the single-letter unit suffix, so a 3-month period can be written as "3M".
        /// </summary>
        public static String TimeUnitToString(TimeUnit u)
        {
            if (u == TimeUnit.Days) return "D";
            if (u == TimeUnit.Weeks) return "W";
            if (u == TimeUnit.Months) return "M";
            if (u == TimeUnit.Years) return "Y";
            throw new Exception("Invalid time unit");
        }

        /// <summary>
        /// Matching is case-sensitive and takes singular names, which map to plural enum members.
        /// Only these eight categories are accepted, so names such as those for schedulers or
        /// volatilities throw here.
        /// </summary>
        public static ObjectCategory StringToObjectCategory(String category)
        {
            if (category == "Quote") return ObjectCategory.Quotes;
            if (category == "MarketData") return ObjectCategory.MarketData;
            if (category == "Curve") return ObjectCategory.Curves;
            if (category == "Trade") return ObjectCategory.Trades;
            if (category == "Portfolio") return ObjectCategory.Portfolios;
            if (category == "Model") return ObjectCategory.Models;
            if (category == "Method") return ObjectCategory.Methods;
            if (category == "Index") return ObjectCategory.Indexes;
            throw new Exception("Invalid object category");
        }
    }
}
