/*
 * Builds a futures contract's rate period from its contract ID and reuses the FRA discount-factor
 * formula inherited from FRASolver, optionally replacing the quoted rate by a convexity-adjusted
 * forward. The start and end dates come from the same month-code parsing, with the end rolled
 * forward by the contract tenor.
 */
namespace TalriTia.Market
{
    using TalriTia.Market.Quotes;
    using TalriTia.ClosedForms;

    /// <summary>Interest Rate Futures solver.</summary>
    public class FuturesSolver: FRASolver
    {
        public FuturesSolver(double q, Date curveDate, Futures instrument, FuturesConvexity convexityModel)    : base(q)
        {
            // Time legs
            Calendar calendar = instrument.GetCalendar();
            FuturesScheduler futures = instrument.Scheduler();
            BusinessDayConvention bsd = futures.BSD;
            DayCounter dayCounter = futures.DayCount;

            // Future's specifications
            string currentID = instrument.CurrentID();
            int nthWeek = futures.WeekOfMonth;
            string dayOfWeek = futures.DayOfWeek;
            Period tenor = futures.Tenor;

            // Find the underlying date range based on the current/spot contract's id
            this.Pillar = FuturesDateNew(currentID, nthWeek, dayOfWeek, tenor,
                                         calendar, bsd, true);
            // Pillar is the end of the rate period, rolled forward by the tenor, and fixDate is
            // its start; the inherited Solve discounts from fixDate to Pillar over this accrual.
            this.fixDate = FuturesDateNew(currentID, nthWeek, dayOfWeek, tenor,
                                          calendar, bsd, false);

            this.accrual = dayCounter.YearFraction(this.fixDate, this.Pillar);

            // Convexity adjustment
            if (convexityModel == null)
            {
                // Without a convexity model the quote is used as given; with one, the inherited
                // Solve works on the model's equivalent forward instead of the raw quote.
                this.quote = q;
            }
            else
            {
                this.quote = convexityModel.EquivalentForward(q, this.fixDate, this.Pillar, this.accrual, curveDate, dayCounter);
            }
        }

        /// <summary>New logic based on the month code.</summary>
        private Date FuturesDateNew(string currentID, int nthWeek, string weekDay, Period tenor, Calendar cdr, BusinessDayConvention bsd, bool isExpiry)
        {
            // The month rolling below adds the tenor's length to a month number, so only
            // month-based tenors make sense.
            if (tenor.units() != TimeUnit.Months)
            {
                throw new System.Exception("Only months are handled in Futures tenors");
            }

            // The ID's final seven characters are read as a three-letter month code followed by a
            // four-digit year.
            string id = currentID.Truncate(currentID.Length-7, 7);
            int fixMonth = Converter.StringToIntMonth(id.Truncate(0, 3));
            int fixYear = int.Parse(id.Truncate(3, 4));

            if (isExpiry)
            {
                int roll = tenor.length();
                fixMonth += roll;
                // Wraps into the next year once, e.g. month 11 with a 3-month tenor becomes 14,
                // then month 2 of the following year.
                if (fixMonth > 12)
                {
                    fixMonth -= 12;
                    fixYear++;
                }
            }
            var weekday = Converter.StringToDayOfWeek(weekDay);
            var date = Date.nthWeekday(nthWeek, weekday, fixMonth, fixYear);
            // The nth given weekday of that month is moved onto a business day under the
            // contract's convention.
            return cdr.Adjust(date, bsd);
        }

        /// <summary>Find the underlying date range based on the current/spot contract's id</summary>
        // Old logic based on a sequential assumption.
        private Date FuturesDate(string id, int nthWeek, string weekDay, Calendar cdr, BusinessDayConvention bsd, bool isExpiry)
        {
            // Expects nine characters: month code, four-digit year, a '+' at position 7, and a
            // single roll digit at position 8 that gives the months to the expiry.
            if (id.Length != 9 || id.Truncate(7, 1) != "+")
            {
                throw new System.Exception("Invalid futures ID");
            }

            // Truncate futures ID
            int fixMonth = Converter.StringToIntMonth(id.Truncate(0, 3));
            int fixYear = int.Parse(id.Truncate(3, 4));

            if (isExpiry)
            {
                int roll = int.Parse(id.Truncate(8, 1));
                fixMonth += roll;
                if (fixMonth > 12)
                {
                    fixMonth -= 12;
                    fixYear++;
                }
            }

            var weekday = Converter.StringToDayOfWeek(weekDay);
            var date = Date.nthWeekday(nthWeek, weekday, fixMonth, fixYear);
            return cdr.Adjust(date, bsd);
        }
    }
}
