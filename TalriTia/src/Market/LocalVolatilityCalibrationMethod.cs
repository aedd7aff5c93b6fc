namespace TalriTia.Market
{
    /// <summary>
    /// How local volatility is drawn from a zero surface, as its LocalVolMethod() tells:
    /// Dupire from the implied-vol derivatives (ZeroSurface's default 0), Blended from the
    /// surface's own density (NormalMixtureSurface passes 1).
    /// </summary>
    public enum LocalVolatilityCalibrationMethod
    {
        Dupire = 0,
        Blended = 1
    }
}
