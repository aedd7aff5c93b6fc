/*
 * Market enumerations; most of them reserve 0 for Null, so a default value reads as unset.
 */
namespace TalriTia.Market
{
    public enum CSAMethod
    {
        Posted = 0,
        CTD = 1
    }

    public enum DDCalibrationType
    {
        Optimization = 0,
        Approximation = 1
    }

    /// <summary>
    /// Selects the scale in which strikes are expressed.
    /// </summary>
    public enum StrikeScale
    {
        Null = 0,
        Absolute = 1,
        Moneyness = 2,
        LogMoneyness = 3,
        ScaledLogMoneyness = 4
    }

    public enum TimeInterpolationType
    {
        Null = 0,
        V2T = 1,
        Linear = 2,
        Constant = 3
    }

    public enum ZeroSurfaceTimeDirection
    {
        Null = 0,
        Interpolated = 1,
        Functional = 2
    }
}
