/*
 * Prices options from a calibrated diffusion-plus-jump model. Calibrate drops negative strikes and
 * runs a simplex search over MertonObjective to fit three jump parameters plus either one constant
 * diffusion vol or a piecewise-constant diffusion-vol curve, then builds a MertonCalculator.
 * Pricing passes a cached diffusion variance to that calculator, so Cache(t) must come before
 * ForwardPriceWithCache; ForwardPrice does both. Calibrate must run before any pricing, because
 * the calculator is only built there.
 */
using TalriTia.ClosedForms;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Optimization;
using System;

namespace TalriTia.Market {
  public class MertonSurface : ZeroSurface {
    public MertonSurface(bool isTimeDependent_ = false) : base(true) { isTimeDependent = isTimeDependent_; }

    public override void Cache(double t) { cacheDiffVar =  isTimeDependent ?  DiffusionVar(t) : s2 * t; }

    public override double ForwardPrice(double t, double x, double fwd, bool isCall) {  Cache(t); return ForwardPriceWithCache(t, x, fwd, isCall); }

    public override double ForwardPriceWithCache(double t, double x, double fwd, bool isCall) {
      // x is a strike expressed as a multiple of the forward, so fwd·x is the absolute strike.
      return calculator.Price(t, fwd, fwd * x, isCall, cacheDiffVar); }

    public override void Calibrate(double[] times, double[] forwards, double[][] strikes, double[][] impliedVols, int[] atmIdx) {
      base.Calibrate(times, forwards, strikes, impliedVols, atmIdx);
      double[][] inputStrikes, inputImpliedVols;
      int[] inputAtmIdx;
      StripNegativeStrikes(strikes, impliedVols, atmIdx, out inputStrikes, out inputImpliedVols, out inputAtmIdx);

      Function objective = new MertonObjective(times, forwards, inputStrikes, inputImpliedVols, inputAtmIdx, isTimeDependent);

      int nDims = isTimeDependent ? 3 : 4;
      //                      0    NC      TD
      //                                    0
      //                     L1    1        1
      //                     L2    2        2
      //                     L3    3        3
      double[] lwBounds = new double[nDims];
      double[] upBounds = new double[nDims];
      double[] initial = new double[nDims];
      // jShift moves the jump parameters past the diffusion vol that only the constant mode
      // carries.
      int jShift = isTimeDependent ? 0 : 1;
      if (!isTimeDependent) {
        lwBounds[0] = 0.0; upBounds[0] = 0.5; initial[0] = 0.1;
      }
      lwBounds[jShift] = 0.0; upBounds[jShift] = 0.25; initial[jShift] = 0.05;  // L1
      lwBounds[jShift + 1] = -0.3; upBounds[jShift + 1] = 0.1;  initial[jShift + 1] = 0;  // L2
      lwBounds[jShift + 2] = 0.0; upBounds[jShift + 2] = 1.0;  initial[jShift + 2] = 0.1;  // L3

      Constraint constraint = new RangeConstraint(lwBounds, upBounds);
      Fitness problem = new Fitness(objective, constraint);

      Optimizer initialOptimizer;
      Point optimum;

      double[] steps = new double[nDims];
      // The initial simplex steps span a quarter of each box, for example 0.0625 for L1 with
      // bounds [0, 0.25].
      for (int j = 0; j < nDims; j++) { steps[j] = (upBounds[j] - lwBounds[j]) / 4; }
      double tol = 1e-8;

      initialOptimizer = new Simplex(1000000, 1000, steps, tol);
      initialOptimizer.SetInitializationRange(lwBounds, upBounds);
      initialOptimizer.SetInitialPopulation(new double[1][].Set(initial));
      optimum = initialOptimizer.Minimize(problem);

      if (isTimeDependent) {
        jumpParameters = optimum.Coordinate;
        ((MertonObjective)objective).OptimumDiffusion(jumpParameters, out tDiff, out diffVol, out diffVar, out impliedT, out impliedS);
      }
      else {
        double[] param = optimum.Coordinate;
        jumpParameters[0] = param[1];  // L1
        jumpParameters[1] = param[2];  // L2
        jumpParameters[2] = param[3];  // L3
        sigma = param[0];
        // MertonObjective.Value used x[0]² as the variance rate, so s2 = sigma² keeps Cache's s2·t
        // consistent with what was fitted.
        s2 = Math.Pow(sigma, 2);
      }
      calculator = new MertonCalculator(jumpParameters);
    }

    public double[] JumpParameters() { return jumpParameters; }

    public double ConstantVol() { if (isTimeDependent) { throw new Exception("Constant volatility does not exist in Merton++"); } else { return sigma; } }

    public void DiffusionGrid(out double[] tDiff_, out double[] diffVol_) { tDiff_ = tDiff.Copy(); diffVol_ = diffVol.Copy(); }

    public void ImpliedDiffusionGrid(out double[] impliedT_, out double[] impliedS_) { impliedT_ = impliedT.Copy(); impliedS_ = impliedS.Copy(); }

    private double DiffusionVar(double t) {
      double smallUp = 1e-8;
      double diffusionVar;
      // Cumulative diffusion variance grows linearly inside each interval. With tDiff {0, 0.5},
      // diffVol {0.2, ≈0.283} and diffVar {0, 0.02}, t = 0.25 gives 0.01 and t = 1 gives 0.02 +
      // 0.08·0.5 = 0.06. After the last interval start, the last vol is extended.
      if (t < smallUp) {
        diffusionVar = 0;
      }
      else if (t > tDiff.Back() - smallUp) {
        diffusionVar = diffVar.Back() + Math.Pow(diffVol.Back(), 2) * (t - tDiff.Back()); 
      }
      else {
        int expIdx = tDiff.UpperBound(t, smallUp) - 1;
        diffusionVar = diffVar[expIdx] + Math.Pow(diffVol[expIdx], 2) * (t - tDiff[expIdx]);
      }
      return diffusionVar;
    }

    private bool isTimeDependent;
    private double[] tDiff, diffVol, diffVar, impliedT, impliedS;  // analytic diffusion volatility
    private double[] jumpParameters = new double[3];
    double sigma;
    double s2;
    double cacheDiffVar;
    MertonCalculator calculator;
  }
}
