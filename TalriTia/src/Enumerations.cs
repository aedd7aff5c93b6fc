/*
 * Shared enumerations for schedule frequency, calendar months, object categories, payment timing
 * and time units.
 */
namespace TalriTia
{
    /// <summary>
    /// Most values equal the number of periods per year, such as Quarterly = 4; NoFrequency, Once
    /// and OtherFrequency are markers outside that rule.
    /// </summary>
    public enum Frequency
    {
        NoFrequency = -1,
        Once = 0,
        Annual = 1,
        Semiannual = 2,
        EveryFourthMonth = 3,
        Quarterly = 4,
        Bimonthly = 6,
        Monthly = 12,
        EveryFourthWeek = 13,
        Biweekly = 26,
        Weekly = 52,
        Daily = 365,
        OtherFrequency = 999
    }

    /// <summary>
    /// Short names reuse the numbers of the full names, so converting a value to text may give
    /// either name; numbering starts at 1, so default(Month) has no name.
    /// </summary>
    public enum Month
    {
        January = 1,
        February = 2,
        March = 3,
        April = 4,
        May = 5,
        June = 6,
        July = 7,
        August = 8,
        September = 9,
        October = 10,
        November = 11,
        December = 12,
        Jan = 1,
        Feb = 2,
        Mar = 3,
        Apr = 4,
        Jun = 6,
        Jul = 7,
        Aug = 8,
        Sep = 9,
        Oct = 10,
        Nov = 11,
        Dec = 12
    }

    public enum ObjectCategory
    {
        Null = 0,
        Quotes = 1,
        MarketData = 2,
        Curves = 3,
        Trades = 4,
        Portfolios = 5,
        Models = 6,
        Methods = 7,
        Indexes = 8,
        Schedulers = 9,
        Volatilities = 10,
        Scenarios = 11,
        Regressions = 12,
        Counterparties = 13,
        CSAs = 14,
        TimeScapeConverters = 15
    }

    /// <summary>
    /// Arrear = 0 makes it the default value.
    /// </summary>
    public enum PaymentType
    {
        Arrear = 0,
        Advance = 1
    }

    public enum TimeUnit
    {
        Days = 0,
        Weeks = 1,
        Months = 2,
        Years = 3
    }
}
