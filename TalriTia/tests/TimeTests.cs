/*
 * Checks year fractions by day-count name, business-day adjustment and advancing on single and
 * joint calendars, and Date and Period arithmetic, all with dates written day first. It also
 * covers accrual schedules, the global Timer, and the XML database: schedulers read from a
 * hand-written file and quote histories written and queried back. The database tests create their
 * own temporary folder and delete it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TalriTia.Tests
{
    public class TimeTests
    {
        [Theory]
        [InlineData("Act/360", "01/01/2012", "01/07/2012", 182 / 360.0)]
        [InlineData("Act/365", "01/01/2012", "01/07/2012", 182 / 365.0)]
        // 184 days of 2011 over 365 and 182 days of 2012 over 366
        [InlineData("Act/Act", "01/07/2011", "01/07/2012", 184 / 365.0 + 182 / 366.0)]
        // Bond basis keeps an end on the 31st when the start is before the 30th; Eurobond does not
        [InlineData("30/360", "15/01/2012", "31/03/2012", 76 / 360.0)]
        [InlineData("30/360(BondBasis)", "31/01/2012", "31/03/2012", 60 / 360.0)]
        [InlineData("30E/360", "15/01/2012", "31/03/2012", 75 / 360.0)]
        // February 2012 has 21 weekdays, less the two Carnival days (20 and 21)
        [InlineData("BRL:252", "01/02/2012", "01/03/2012", 19 / 252.0)]
        [InlineData("Act/365.25", "01/01/2012", "01/01/2014", 731 / 365.25)]
        public void YearFractionOfEachDayCountName(string name, string d1, string d2, double expected)
        {
            var dc = new DayCounter(name);
            // Dates are given as dd/MM/yyyy. For example, 01/01/2012 to 01/07/2012 spans
            // 31+29+31+30+31+30 = 182 days.
            Assert.Equal(expected, dc.YearFraction(new Date(d1), new Date(d2)), 12);
        }

        [Fact]
        public void ModelDayCounterUsesYearsOf365Point25Days()
        {
            // 01/01/2012 to 01/01/2014 is 366 + 365 = 731 days, divided by 365.25.
            DayCounter dc = new ModelDayCounter();
            Assert.Equal(731 / 365.25, dc.YearFraction(new Date("01/01/2012"), new Date("01/01/2014")), 12);
        }

        [Fact]
        public void UnknownDayCountNameThrows()
        {
            // Names are case sensitive: "ACT/360" is rejected although "Act/360" is valid.
            // Assert.Throws also requires the exact Exception type.
            var e = Assert.Throws<Exception>(() => new DayCounter("ACT/360"));
            Assert.Contains("Invalid daycount type", e.Message);
        }

        // Saturday 31/03/2012, Sunday 01/04/2012, Carnival Monday 20/02/2012 (Tuesday 21 too)
        [Theory]
        [InlineData("Following", "20/02/2012", "22/02/2012")]
        [InlineData("ModifiedFollowing", "31/03/2012", "30/03/2012")]
        [InlineData("Preceding", "01/04/2012", "30/03/2012")]
        [InlineData("ModifiedPreceding", "01/04/2012", "02/04/2012")]
        [InlineData("Unadjusted", "20/02/2012", "20/02/2012")]
        public void AdjustsOnTheBrazilianCalendar(string convention, string date, string expected)
        {
            // Following from Carnival Monday skips Tuesday as well and lands on Wednesday 22.
            // ModifiedFollowing from Saturday 31 March would cross into April, so it steps back to
            // Friday 30. ModifiedPreceding from Sunday 1 April would fall into March, so it goes
            // forward to Monday 2.
            var cdr = new Calendar("BR");
            Assert.Equal(expected, cdr.Adjust(new Date(date), new BusinessDayConvention(convention)).ToString());
        }

        [Fact]
        public void AdvanceCountsBusinessDaysAndAddsMonths()
        {
            var cdr = new Calendar(new List<string> { "BR" });
            var mf = new BusinessDayConvention("ModifiedFollowing");
            // From Friday over the weekend and Carnival
            Assert.Equal("22/02/2012", cdr.Advance(new Date("17/02/2012"), new Period("1D"), mf).ToString());
            // One business day back from Wednesday 22 skips both Carnival days and the weekend,
            // landing on Friday 17.
            Assert.Equal("17/02/2012", cdr.Advance(new Date("22/02/2012"), new Period("-1D"), mf).ToString());
            // 31 January plus one month is clipped to 29 February
            Assert.Equal("29/02/2012", cdr.Advance(new Date("31/01/2012"), new Period("1M"), mf).ToString());
            // With endOfMonth, the last business day of April goes to the last one of May
            Assert.Equal("31/05/2012", cdr.Advance(new Date("30/04/2012"), new Period("1M"), mf, true).ToString());
            // Without the end-of-month flag, 30 April plus one month stays on 30 May, a business
            // day, rather than moving to 31 May.
            Assert.Equal("30/05/2012", cdr.Advance(new Date("30/04/2012"), new Period("1M"), mf).ToString());
        }

        [Fact]
        public void JointCalendarHasTheHolidaysOfEach()
        {
            // ANZAC Day (25/04/2012) is an Australian holiday only; Tiradentes (21/04/2015) a
            // Brazilian one
            var joint = new Calendar(new List<string> { "AU", "BR" });
            // Each single calendar treats the other country's holiday as a business day, while the
            // joint one treats both as holidays.
            Assert.True(new Calendar("BR").isBusinessDay(new Date("25/04/2012")));
            Assert.True(new Calendar("AU").isBusinessDay(new Date("21/04/2015")));
            Assert.False(joint.isBusinessDay(new Date("25/04/2012")));
            Assert.False(joint.isBusinessDay(new Date("21/04/2015")));
            Assert.True(joint.isBusinessDay(new Date("24/04/2012")));
            // An unknown calendar code is refused when the calendar is built.
            Assert.Throws<Exception>(() => new Calendar("XX"));
        }

        [Fact]
        public void DateArithmeticAsSchedulesUseIt()
        {
            var d = new Date("31/03/2012");
            // 31 March minus one month is clipped to 29 February, since 2012 is a leap year.
            Assert.Equal("29/02/2012", (d - new Period("1M")).ToString());
            Assert.Equal("31/03/2013", (d + new Period("1Y")).ToString());
            // Subtracting two Dates gives whole days: 2 March to 31 March is 29.
            Assert.Equal(29, d - new Date("02/03/2012"));
            // Adding or subtracting an int moves by days, and a Date rebuilt from its serial
            // number is equal to the original.
            Assert.True(d - 1 < d && d + 1 > d && d == new Date(d.serialNumber()) && d != d + 7);
            Assert.True(Date.isEndOfMonth(d));
            Assert.Equal("30/04/2012", Date.endOfMonth(new Date("02/04/2012")).ToString());
            // Third Wednesday of September 2012
            Assert.Equal("19/09/2012", Date.nthWeekday(3, DayOfWeek.Wednesday, 9, 2012).ToString());
        }

        [Fact]
        public void IMMDateIsThePreviousOrNextQuarterDate()
        {
            var d = new Date("15/05/2012");
            // 15 May lies between the March and June dates, so the previous flag gives March and
            // the next gives June.
            Assert.Equal("20/03/2012", d.IMMDate(20, 3, false).ToString());
            Assert.Equal("20/06/2012", d.IMMDate(20, 3, true).ToString());
            // 19/03/2012 is one day before 20 March, so with these arguments the previous date
            // falls in December 2011.
            Assert.Equal("20/12/2011", new Date("19/03/2012").IMMDate(20, 6, false).ToString());
        }

        [Fact]
        public void PeriodsCombineAndCompareByLength()
        {
            // FRA: term 6M and tenor 3M give a period from 3M to 6M
            Assert.Equal("3M", (new Period("6M") - new Period("3M")).ToString());
            Assert.Equal("-1D", (-new Period("1D")).ToString());
            // Periods compare by length, so twelve months equals one year.
            Assert.True(new Period("12M") == new Period("1Y"));
            Assert.True(new Period("0D") == new Period(0, TimeUnit.Days));
            Assert.True(new Period("1W") < new Period("1M") && new Period("2Y") > new Period("18M"));
            Assert.Equal(0.5, new Period("6M").YearFraction());
            var sorted = new[] { new Period("1W"), new Period("1M"), new Period("3M"), new Period("1Y") };
            // UpperPeriod returns the index of the first period longer than 2M, which is 3M at
            // index 2.
            Assert.Equal(2, sorted.UpperPeriod(new Period("2M")));
        }

        // Rolling forward from a month end, the periods end on month ends but the last one still
        // ends on the maturity.
        [Fact]
        public void EndOfMonthForwardRollKeepsTheMaturity()
        {
            Date[] starts, ends;
            // From 31 January, 3M forward with end-of-month gives 30 April. The next roll, 31
            // July, lies past 15 June, so the second period is cut short to end on the maturity.
            ScheduleCalculator.AccrualSchedule(new Date("31/01/2012"), new Date("15/06/2012"), new Period("3M"), "Forward(EndOfMonth)",
                new Calendar("AU"), new BusinessDayConvention("Unadjusted"), out starts, out ends);
            Assert.Equal(new[] { "31/01/2012", "30/04/2012" }, starts.Select(d => d.ToString()));
            Assert.Equal(new[] { "30/04/2012", "15/06/2012" }, ends.Select(d => d.ToString()));
        }

        // A timer started and stopped twice reports the sum of its two runs.
        [Fact]
        public void TimerAddsEachRunOnce()
        {
            // Timer records are global, so a unique ID keeps this test clear of any other timer.
            string id = "TimeTests" + Guid.NewGuid().ToString("N");
            Timer.Start(id);
            // The sleep makes the first run long enough to stand apart from the near-instant
            // second run.
            System.Threading.Thread.Sleep(200);
            Timer.Stop(id);
            double first = Timer.Records().Single(r => r.ID == id).Time;
            Timer.Start(id);
            Timer.Stop(id);
            // The gap between the two readings is the second run alone, which shows the first
            // run's time is kept and added to rather than replaced.
            Assert.InRange(Timer.Records().Single(r => r.ID == id).Time - first, 0.0, 0.1);
            // Removing the record leaves the global timer list as it was.
            Timer.Remove(id);
        }

        private static string NewRoot()
        {
            // Each call gives a new temporary folder; the test that asked for it deletes it when
            // done.
            var root = Path.Combine(Path.GetTempPath(), "talritia-time-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        [Fact]
        public void LegScheduleFromASchedulerLoadedFromXml()
        {
            var root = NewRoot();
            var dir = Path.Combine(root, "Schedulers");
            Directory.CreateDirectory(dir);
            // The scheduler is read from Schedulers/<ID>.xml under the database root, with
            // elements that mirror the scheduler properties.
            File.WriteAllText(Path.Combine(dir, "BRL6M.xml"),
                "<StandardLegScheduler><ID>BRL6M</ID><Type>Standard</Type>" +
                "<Tenor>6M</Tenor><EffShift>2D</EffShift><Roll>Backward</Roll>" +
                "<BSD>ModifiedFollowing</BSD><DayCount>BRL:252</DayCount>" +
                "<Calendars><string>BR</string></Calendars>" +
                "<PayDelay>0D</PayDelay><FixingTerm>1D</FixingTerm><PaymentConvention>Arrear</PaymentConvention>" +
                "</StandardLegScheduler>");
            var db = new DataBaseXml(root);

            var scheduler = (LegScheduler)SchedulerFactory.Get("BRL6M", db, false);
            // Friday 28/09/2012 plus two Brazilian business days, then one year
            var schedule = scheduler.Schedule(new Date("28/09/2012"), new Period("1Y"));

            // Friday 28/09/2012 plus two BR business days is Tuesday 2 October. Rolling backward
            // over one year with a 6M tenor gives two periods, and with no pay delay each payment
            // falls on its accrual end.
            Assert.Equal(new[] { "02/10/2012", "02/04/2013" }, schedule.AccrualStart.Select(d => d.ToString()));
            Assert.Equal(new[] { "02/04/2013", "02/10/2013" }, schedule.AccrualEnd.Select(d => d.ToString()));
            Assert.Equal(new[] { "02/04/2013", "02/10/2013" }, schedule.Pay.Select(d => d.ToString()));
            // One business day before each start
            Assert.Equal(new[] { "01/10/2012", "01/04/2013" }, schedule.Fixing.Select(d => d.ToString()));
            // Brazilian business days in each period over 252
            Assert.Equal(122 / 252.0, schedule.Accrual[0], 12);
            // 122 and 129 are the BR business days in the two periods, counted by the BRL:252 day
            // count.
            Assert.Equal(129 / 252.0, schedule.Accrual[1], 12);
            Directory.Delete(root, true);
        }

        [Fact]
        public void QuoteHistoryIsStoredBySerialNumber()
        {
            var root = NewRoot();
            var db = new DataBaseXml(root);
            // Dates are added out of order, and the file keeps one value per date.
            db.AddQuote("BRLCDI", new Date("28/09/2012"), 7.35);
            db.AddQuote("BRLCDI", new Date("27/09/2012"), 7.40);
            // The same date again replaces the value
            db.AddQuote("BRLCDI", new Date("28/09/2012"), 7.36);

            Assert.Equal(7.36, db.GetQuote("BRLCDI", new Date("28/09/2012")));
            Assert.Equal(7.40, db.GetQuote("BRLCDI", new Date("27/09/2012")));
            // The quote file sits at MarketData/<ID>.xml and holds each date as its serial number.
            Assert.Contains("<Date>41180</Date>", File.ReadAllText(Path.Combine(root, "MarketData", "BRLCDI.xml")));
            // Query results are strings. First and last dates are formatted day first, and the
            // minimum is 7.36 because 7.35 was replaced.
            Assert.Equal("27/09/2012", db.QuoteDataQuery("BRLCDI", "FirstDate"));
            Assert.Equal("28/09/2012", db.QuoteDataQuery("BRLCDI", "LastDate"));
            Assert.Equal(7.36.ToString(), db.QuoteDataQuery("BRLCDI", "MinValue"));
            // A date with no stored value throws IOException rather than returning a default.
            Assert.Throws<IOException>(() => db.GetQuote("BRLCDI", new Date("26/09/2012")));
            Directory.Delete(root, true);
        }
    }
}
