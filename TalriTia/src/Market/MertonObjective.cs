/*
 * Builds the least-squares calibration target for a diffusion-plus-lognormal-jump model. The
 * constructor turns implied vols into Black call prices. Value prices every quote with
 * MertonCalculator from three jump parameters and a diffusion variance per maturity, then sums
 * squared relative errors. In time-dependent mode, OptimizeDiffusion first bootstraps cumulative
 * variances maturity by maturity, each by a Brent search that matches the ATM price through
 * MertonDiffObjective, a Poisson-weighted sum of Black prices. OptimumDiffusion turns those
 * cumulative variances into piecewise-constant vols.
 */
using TalriTia.ClosedForms;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using TalriTia.Maths.Optimization;
using System;
using System.Collections.Generic;

namespace TalriTia.Market {   
  public class MertonObjective : Function {
    public MertonObjective(double[] t, double[] fwd, double[][] strikes_, double[][] mktVols, int[] atmIdx_, bool isTimeDependent_) {
      maturities = t;
      forwards = fwd;
      strikes = strikes_;
      atmIdx = atmIdx_;
      isTimeDependent = isTimeDependent_;
      // The first maturity must be strictly positive because quotes are scaled by sqrt(t) and
      // OptimumDiffusion divides by maturities[0].
      if (maturities[0] < 1e-06) { throw new Exception("Options fixing at t = 0 not supported in Merton calibration"); }
      nMaturities = maturities.Length;
      if (forwards.Length != nMaturities || strikes.Length != nMaturities || mktVols.Length != nMaturities) 
        { throw new Exception("Inconsistent sizes in Merton calibration"); }
      mktPrices = new double[nMaturities][];
      weights = new double[nMaturities][];
      for (int t_idx = 0; t_idx < nMaturities; t_idx++) {
        int nStrikes = mktVols[t_idx].Length;
        if (strikes[t_idx].Length != nStrikes) { throw new Exception("Inconsistent sizes in Merton calibration"); }
        mktPrices[t_idx] = new double[nStrikes];
        weights[t_idx] = new double[nStrikes];
        double f = forwards[t_idx];
        double st = Math.Sqrt(maturities[t_idx]);
        for (int k_idx = 0; k_idx < nStrikes; k_idx++) {
          mktPrices[t_idx][k_idx] = BlackFormula.Price(f, strikes[t_idx][k_idx], mktVols[t_idx][k_idx] * st, isCall);
          weights[t_idx][k_idx] = 1;
        }
      }
      diffTol = 1.0e-3;
      diffIter = 30;
    }

    public override double Value(double[] x) {  // x = [sigma, L1, L2, L3]
      double[] p;      
      double sigma = 0;
      if (isTimeDependent) { p = x; }
      else { p = new double[3]; p[0] = x[1]; p[1] = x[2]; p[2] = x[3]; sigma = Math.Pow(x[0], 2); }
      if (isTimeDependent) { OptimizeDiffusion(p); }
      double sum = 0.0;
      MertonCalculator calculator = new MertonCalculator(p);
      for (int t_idx = 0; t_idx < nMaturities; t_idx++) {
        double[] prices = mktPrices[t_idx];
        double[] k = strikes[t_idx];
        double t = maturities[t_idx];
        double f = forwards[t_idx];
        int nStrikes = prices.Length;
        bool[] cp = new bool[nStrikes].Set(isCall);
        double[] w = weights[t_idx];
        double diffVar = isTimeDependent ? mktDiffVar[t_idx] : sigma * t;
        double[] mertonPrice = calculator.Prices(t, f, k, cp, diffVar);
        for (int i = 0; i < nStrikes; i++) {
          double price = prices[i];
          double diff = mertonPrice[i] - price;
          if (relative) { diff /= price; }
          sum += w[i] * diff * diff;
        }
      }
      return sum;
    }

    public void OptimumDiffusion(double[] x, out double[] tDiff, out double[] diffVol, out double[] diffVar, out double[] impliedT, out double[] impliedS) {
      OptimizeDiffusion(x);
      tDiff = new double[nMaturities];
      diffVol = new double[nMaturities];
      diffVar = new double[nMaturities];
      impliedT = maturities.Copy();
      impliedS = new double[nMaturities];
      // With maturities {0.5, 1} and cumulative variances {0.02, 0.06}, this gives tDiff = {0,
      // 0.5}, diffVol = {0.2, ≈0.283}, diffVar = {0, 0.02} and impliedS = {0.2, ≈0.245}; impliedS
      // is the flat vol that reproduces each cumulative variance.
      tDiff[0] = 0.0;
      diffVol[0] = Math.Sqrt(mktDiffVar[0] / maturities[0]);
      diffVar[0] = 0.0;
      for (int i = 1; i < nMaturities; i++) {
        double t_ll = maturities[i - 1];
        double diffVar_ll = mktDiffVar[i - 1];
        tDiff[i] = t_ll;
        diffVol[i] = Math.Sqrt((mktDiffVar[i] - diffVar_ll) / (maturities[i] - t_ll));
        diffVar[i] = diffVar_ll;
      }
      for (int i = 0; i < nMaturities; i++) { impliedS[i] = Math.Sqrt(mktDiffVar[i] / maturities[i]); }
    }

    private void OptimizeDiffusion(double[] x) {
      // The variance added on each interval is searched within [0, 2·deltaT], starting at a tenth
      // of that. For deltaT = 0.5 the range is [0, 1] and the start is 0.1.
      double diffBound = 2;
      mktDiffVar = new double[nMaturities].Set(0.0);
      double currentVar = 0.0;
      for (int t_idx = 0; t_idx < nMaturities; t_idx++) {        
        double t_ll = t_idx == 0 ? 0.0 : maturities[t_idx - 1];
        double t_l = maturities[t_idx];
        double deltaT = t_l - t_ll;
        Constraint constraint = new MertonDiffConstraint(t_l - t_ll, diffBound);
        int atmIndex = atmIdx[t_idx];
        Fitness problem = new Fitness(new MertonDiffObjective(x, currentVar, t_l, forwards[t_idx], strikes[t_idx][atmIndex],
                                                             mktPrices[t_idx][atmIndex]), constraint);
        Optimizer initialOptimizer = new Brent(1000000, diffIter, 0.0, deltaT * diffBound, diffTol);
        initialOptimizer.SetInitialPoint(new double[1].Set(deltaT * diffBound / 10.0));
        Point optimum = initialOptimizer.Minimize(problem);
        mktDiffVar[t_idx] = currentVar + optimum.Coordinate[0];
        currentVar = mktDiffVar[t_idx];
      }
    }

    private double[] maturities;
    private double[] forwards;
    private double[][] strikes;
    private double[][] weights;
    private double[][] mktPrices;
    private int nMaturities;
    private int[] atmIdx;
    private double[] mktDiffVar;
    private double diffTol;
    private int diffIter;
    private bool relative = true;
    private bool isCall = true;
    private bool isTimeDependent;
  }

  internal class MertonDiffObjective : Function {
    public MertonDiffObjective(double[] p, double currentVar_, double t, double fwd, double k, double mktPrice_) {
      currentVar = currentVar_;
      mktPrice = mktPrice_;
      strike = k;
      double diffVol2 = p[0];
      double l1 = p[1];
      double l2 = Math.Pow(p[2], 2);
      // p[0]·t is used as the Poisson mean, p[1] as the mean log jump and p[2]² as its variance.
      // With p[1] = 0.05 and p[2] = 0.1, logKbar = 0.055 and kBar ≈ 0.0565.
      double logKbar = l1 + 0.5 * l2;
      double kBar = Math.Exp(logKbar) - 1;  // = EQ[Y-1]
      int NMax = 250;
      double eps = 1E-8;
      double lamT = diffVol2 * t;
      // Scaling the forward by exp(−kBar·λt) makes the jump-conditional forwards
      // fiHat·exp(i·logKbar), averaged with Poisson weights, return the forward.
      double fiHat = fwd * Math.Exp(-kBar * lamT);
      int meanPoissonJumps = Convert.ToInt32(lamT + 1);
      List<double> cjList = new List<double>();
      List<double> fiList = new List<double>();
      List<double> jvList = new List<double>();
      int i;
      for(i=0; i < NMax; i++) {
        double cji = IntegerTools.PoissonCoefficient(lamT, i);
        cjList.Add(cji);
        fiList.Add(fiHat * Math.Exp(i * logKbar));
        jvList.Add(i * l2);
        // The series stops once a coefficient falls below 1e-8 after passing the rounded λt + 1.
        // For example, λt = 0.3 rounds 1.3 to 1, so terms 0 to 2 are always built.
        if (cji < eps && i > meanPoissonJumps) { break; }
      }
      if(i >= NMax) { throw new Exception("Merton closed-form did not converge"); }
      // Setting nIter = i leaves out the term whose coefficient triggered the stop, although that
      // term is stored.
      nIter = i;       
      coeff = cjList.ToArray();
      fi = fiList.ToArray();
      jvi = jvList.ToArray();
    }

    public override double Value(double x) { return Math.Abs(CallPrice(currentVar + x) - mktPrice); }

    private double CallPrice(double diffVar) {
      double p = 0.0;
      for (int i = 0; i < nIter; i++) {
        // Term i prices with forward fi[i] and total variance diffVar + i·l2, weighted by the
        // probability of i jumps.
        p += coeff[i] * BlackFormula.Price(fi[i], strike, Math.Sqrt(diffVar + jvi[i]), true);
      }
      return p;
    }

    private double currentVar;
    private double mktPrice;
    private double strike;
    private int nIter;
    private double[] coeff;
    private double[] fi;
    private double[] jvi;
  }

  internal class MertonDiffConstraint : RangeConstraint {
    public MertonDiffConstraint(double deltaT, double vol2Bound, bool deathPenalty = true)
      : base(new double[1].Set(0.0), new double[1].Set(deltaT * vol2Bound), deathPenalty) { }
  }
}
