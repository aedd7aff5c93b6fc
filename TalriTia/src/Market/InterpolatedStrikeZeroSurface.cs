/*
 * Stores implied volatility as one interpolated smile per expiry, indexed by moneyness,
 * log-moneyness, or log-moneyness divided by sqrt(expiry). SetGrids converts the supplied strikes,
 * absolute or moneyness, into the chosen coordinate and builds one interpolator per expiry with
 * the configured interpolation and extrapolation names. CalculateAtExpiry maps a moneyness query
 * into the same coordinate before interpolating. Calibrate passes the data to the base class and
 * then calls SetGrids with absolute strikes, and queries need SetGrids to have run first.
 */
using TalriTia.Maths.Interpolations;
using System;

namespace TalriTia.Market {
  public class InterpolatedStrikeZeroSurface : SeparableZeroSurface {
    public InterpolatedStrikeZeroSurface(string strikeType, string interpolation_ = "Linear", string extrapolation_ = "Specific")
      : base ("INTERPOLATED", true) {
      type = "Interpolated";
      SetStrikeScale(strikeType);
      // The scaled form divides by sqrt(expiry), so it has no value at zero expiry.
      if(strikeScale == StrikeScale.ScaledLogMoneyness) { calculableAtZero = false; }
      interpolation = interpolation_;
      extrapolation = extrapolation_;
    }

    public void SetStrikeScale(string type) {
      // Matching is case-insensitive. ABSOLUTE or an unknown name throws instead of changing the
      // scale.
      string strikeType = type.ToUpper();
      if (strikeType == "ABSOLUTE") { throw new Exception("Absolute strike mode not supported"); }
      else if (strikeType == "MONEYNESS") { strikeScale = StrikeScale.Moneyness; }
      else if (strikeType == "LOGMONEYNESS") { strikeScale = StrikeScale.LogMoneyness; }
      else if (strikeType == "SCALEDLOGMONEYNESS") { strikeScale = StrikeScale.ScaledLogMoneyness; }
      else { throw new Exception("Invalid strike scale type in volatility surface: " + type); }
    }

    public void SetGrids(double[] expiries_, double[] forwards, double[][] inputStrikes, double[][] vols, StrikeScale inputScale) {
      SetExpiryAxis(expiries_);
      if (inputStrikes.Length != nExpiries) { throw new Exception("Inconsistent expiry and strike grids in volatility surface"); }
      // Only absolute and moneyness inputs are accepted. Absolute strikes always pass through
      // moneyness first, using each expiry's forward, before any log conversion.
      if (inputScale != StrikeScale.Absolute && inputScale != StrikeScale.Moneyness) {
        throw new Exception("Strike input scale not supported: only use absolute strikes or moneyness");
      }
      if (strikeScale == StrikeScale.Absolute) {
        if (inputScale == StrikeScale.Absolute) {
          strikes = inputStrikes.Copy();
        }
        else if (inputScale == StrikeScale.Moneyness) {
          strikes = StrikeScaleConverter.MoneynessToAbsolute(expiries, forwards, inputStrikes);
        }
      }
      else if (strikeScale == StrikeScale.Moneyness) {
        if (inputScale == StrikeScale.Absolute) {
          strikes = StrikeScaleConverter.AbsoluteToMoneyness(expiries, forwards, inputStrikes);
        }
        else if (inputScale == StrikeScale.Moneyness) {
          strikes = inputStrikes.Copy();
        }
      }
      else if (strikeScale == StrikeScale.LogMoneyness) {
        if (inputScale == StrikeScale.Absolute) {
          double[][] moneyStrikes = StrikeScaleConverter.AbsoluteToMoneyness(expiries, forwards, inputStrikes);
          strikes = StrikeScaleConverter.MoneynessToLogMoneyness(moneyStrikes);
        }
        else if (inputScale == StrikeScale.Moneyness) {
          strikes = StrikeScaleConverter.MoneynessToLogMoneyness(inputStrikes);
        }
      }
      else if (strikeScale == StrikeScale.ScaledLogMoneyness) {
        if (inputScale == StrikeScale.Absolute) {
          double[][] moneyStrikes = StrikeScaleConverter.AbsoluteToMoneyness(expiries, forwards, inputStrikes);
          strikes = StrikeScaleConverter.MoneynessToScaledLogMoneyness(expiries, moneyStrikes);
        }
        else if (inputScale == StrikeScale.Moneyness) {
          strikes = StrikeScaleConverter.MoneynessToScaledLogMoneyness(expiries, inputStrikes);
        }
      }
      else {
        throw new Exception("Invalid strike scale type in volatility surface");
      }
      interpolations = new Interpolation[nExpiries];
      volatilities = vols.Copy();
      for (int i = 0; i < nExpiries; i++) {
        // Each expiry gets its own interpolator from the factory, so smiles are not blended across
        // expiries here.
        interpolations[i] = InterpolationFactory.Get(interpolation, extrapolation);
        interpolations[i].SetGrids(strikes[i], volatilities[i]);
      }
    }

    protected override double CalculateAtExpiry(int expIdx, double x) {
      double strikeConvention;
      // x is read as moneyness: x = 1.1 at expiry 0.25 becomes ln 1.1 ≈ 0.0953 on the log scale,
      // or 0.0953/0.5 ≈ 0.191 on the scaled one. x must be positive for both log scales.
      if (strikeScale == StrikeScale.Moneyness) { strikeConvention = x; }
      else if (strikeScale == StrikeScale.LogMoneyness) { strikeConvention = Math.Log(x); }
      else if (strikeScale == StrikeScale.ScaledLogMoneyness) { strikeConvention = Math.Log(x) / Math.Sqrt(expiries[expIdx]); }
      else { throw new Exception("Invalid strike scale type in volatility surface"); }
      return interpolations[expIdx].Interpolate(strikeConvention);
    }

    public override void Calibrate(double[] times, double[] forwards, double[][] strikes, double[][] impliedVols, int[] atmIdx) {
      base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);
      // Market strikes arrive in absolute terms, which is why the input scale is Absolute.
      SetGrids(times, forwards, strikes, impliedVols, StrikeScale.Absolute);
    }

    private StrikeScale strikeScale;
    private string interpolation;
    private string extrapolation;
    private Interpolation[] interpolations;
    private double[][] strikes;
    private double[][] volatilities;
  }
}
