/*
 * Models volatility that depends on expiry only: one interpolator maps expiry to volatility, and
 * the strike argument is ignored, so both strike derivatives are zero. Cache stores the
 * interpolated value in s, which VolatilityWithCache returns. Calibrate uses each expiry's ATM vol
 * as the grid.
 */
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Functions;

namespace TalriTia.Market {
  public class LogNormalSurface : SeparableZeroSurface {
    public LogNormalSurface(string timeDirectionType)
        : base(timeDirectionType, true) {
      // Field initialisers run before the constructor body, so the default names are already set
      // here.
      SetInterpolation(dfltInterpolation, dfltExtrapolation); }

    public LogNormalSurface(string timeDirectionType, string interpolation, string extrapolation)
        : base(timeDirectionType, true) {
      SetInterpolation(interpolation, extrapolation); }

    private void SetInterpolation(string interpolation, string extrapolation) {
      type = "LogNormal";
      interpolationS = InterpolationFactory.Get(interpolation, extrapolation);
    }

    public void SetGrids(double[] tGrid, double[] sGrid_) {
      SetExpiryAxis(tGrid);
      sGrid = sGrid_.Copy();
      interpolationS.SetGrids(expiries, sGrid);
    }

    public override void Cache(double t) { s = interpolationS.Interpolate(t); }
    public override double Volatility(double t, double x) { Cache(t); return VolatilityWithCache(t, x); }
    public override double VolatilityWithCache(double t, double x) { return s; }
    public override double DVolatilityDx(double t, double x) { return 0; }
    public override double D2VolatilityDx2(double t, double x) { return 0; }


    protected override double CalculateAtExpiry(int expIdx, double x) {
      // Reads the grid node directly and overwrites the cached s. A later VolatilityWithCache
      // returns this node's vol until Cache is called again.
      s = sGrid[expIdx];      
      return VolatilityWithCache(expiries[expIdx], x);
    }

    public override void Calibrate(double[] times, double[] forwards, double[][] strikes, double[][] impliedVols, int[] atmIdx) {
      base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);
      nExpiries = times.Length;
      double[] volatilities = new double[nExpiries];
      for (int i = 0; i < nExpiries; i++) { volatilities[i] = impliedVols[i][atmIdx[i]]; }      
      SetGrids(times, volatilities);
    }

    private Interpolation interpolationS;
    private double[] sGrid;
    private double s;
    private string dfltInterpolation = "Volatility";
    private string dfltExtrapolation = "Constant";
  }
}
