/*
 * Turns market implied volatilities into a least-squares calibration target for a
 * stochastic-volatility pricer. The constructor converts each quote to a Black call price once.
 * Value then prices the whole grid with HestonFormula.Prices for a candidate parameter vector and
 * sums weighted squared relative errors. In time-dependent mode Value first bootstraps a
 * cumulative integral intPhi, maturity by maturity, so that each ATM quote is matched by a
 * one-dimensional Brent search over HestonPhiObjective. OptimumPhi reshapes those cumulative
 * values into piecewise-constant rates, and the constraint classes bound the searches.
 */
using TalriTia.ClosedForms;
using TalriTia.Maths;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using TalriTia.Maths.Optimization;
using System;

namespace TalriTia.Market {   
  public class HestonObjective : Function {
    public HestonObjective(double[] t, double[] fwd, double[][] strikes_, double[][] mktVols, int[] atmIdx_, bool isTimeDependent_) {
      maturities = t;
      forwards = fwd;
      strikes = strikes_;
      atmIdx = atmIdx_;
      isTimeDependent = isTimeDependent_;
      // Only the first maturity is checked against zero, because quotes are scaled by sqrt(t) and
      // OptimumPhi divides by maturities[0]. The bootstrap also takes maturities in ascending
      // order, since each interval length is t[i] − t[i−1].
      if (maturities[0] < 1e-06) { throw new Exception("Options fixing at t = 0 not supported in Heston calibration"); }
      nMaturities = maturities.Length;
      if (forwards.Length != nMaturities || strikes.Length != nMaturities || mktVols.Length != nMaturities) 
        { throw new Exception("Inconsistent sizes in Heston calibration"); }
      mktPrices = new double[nMaturities][];
      weights = new double[nMaturities][];
      for (int t_idx = 0; t_idx < nMaturities; t_idx++) {
        int nStrikes = mktVols[t_idx].Length;
        if (strikes[t_idx].Length != nStrikes) { throw new Exception("Inconsistent sizes in Heston calibration"); }
        mktPrices[t_idx] = new double[nStrikes];
        weights[t_idx] = new double[nStrikes];
        double f = forwards[t_idx];
        double st = Math.Sqrt(maturities[t_idx]);
        for (int k_idx = 0; k_idx < nStrikes; k_idx++) {
          // BlackFormula.Price receives total standard deviation, vol·sqrt(t): a 20% vol at t =
          // 0.25 gives 0.1. isCall is initialised to true before this body runs, so every market
          // price is a call price.
          mktPrices[t_idx][k_idx] = BlackFormula.Price(f, strikes[t_idx][k_idx], mktVols[t_idx][k_idx] * st, isCall);
          weights[t_idx][k_idx] = 1;
        }
      }
      phiTol = 1.0e-3;
      phiIter = 30;
    }

    public override double Value(double[] x) {
      double[] paramVector = BuildParameters(x);
      // Bootstrapping runs first because mktIntPhi is rebuilt for the current parameters and read
      // at every maturity in the loop below.
      if (isTimeDependent) OptimizePhi(paramVector);
      double sum = 0.0;
      for (int t_idx = 0; t_idx < nMaturities; t_idx++) {
        double[] prices = mktPrices[t_idx];
        double[] k = strikes[t_idx];
        double t = maturities[t_idx];
        double f = forwards[t_idx];
        int nStrikes = prices.Length;
        bool[] cp = new bool[nStrikes].Set(isCall);
        double[] w = weights[t_idx];
        double intPhi = isTimeDependent ? mktIntPhi[t_idx] : 0.0;
        double[] hestonPrice = HestonFormula.Prices(t, f, k, cp, paramVector, intPhi);
        for (int i = 0; i < nStrikes; i++) {
          double price = prices[i];
          double diff = hestonPrice[i] - price;
          // Relative errors make a model price of 0.11 against a market price of 0.10 contribute
          // (0.01/0.10)² = 0.01 times its weight, so cheap quotes count as much as expensive ones.
          if (relative) { diff /= price; }
          sum += w[i] * diff * diff;
        }
      }
      return sum;
    }

    /// <summary>
    /// Produces a step function: interval i starts at tPhi[i], has rate phi[i] and starts with
    /// integral intPhi[i]. With maturities {0.5, 1} and mktIntPhi {0.1, 0.3}, this gives tPhi = {0,
    /// 0.5}, phi = {0.2, 0.4} and intPhi = {0, 0.1}.
    /// </summary>
    public void OptimumPhi(double[] x, out double[] tPhi, out double[] phi, out double[] intPhi) {
      OptimizePhi(x);
      tPhi = new double[nMaturities];
      phi = new double[nMaturities];
      intPhi = new double[nMaturities];
      tPhi[0] = 0.0;
      phi[0] = mktIntPhi[0] / maturities[0];
      intPhi[0] = 0.0;
      for (int i = 1; i < nMaturities; i++) {
        double t_ll = maturities[i - 1];
        double intPhi_ll = mktIntPhi[i - 1];
        tPhi[i] = t_ll;
        phi[i] = (mktIntPhi[i] - intPhi_ll) / (maturities[i] - t_ll);
        intPhi[i] = intPhi_ll;
      }
    }

    private void OptimizePhi(double[] x) {
      // Each ATM quote fixes only the increment of intPhi over its own interval, searched within
      // [0, deltaT·phiBound]. The increment is added to the running total, so later maturities
      // build on earlier ones. For deltaT = 0.5 the range is [0, 5] and the search starts at 0.5.
      double phiBound = 10.0;
      mktIntPhi = new double[nMaturities].Set(0.0);
      double currentIntPhi = 0.0;
      for (int t_idx = 0; t_idx < nMaturities; t_idx++) {
        double t_ll = t_idx == 0 ? 0.0 : maturities[t_idx - 1];
        double t_l = maturities[t_idx];
        double deltaT = t_l - t_ll;
        Constraint constraint = new HestonPhiConstraint(t_l - t_ll, phiBound);
        int atmIndex = atmIdx[t_idx];
        Fitness problem = new Fitness(new HestonPhiObjective(x, currentIntPhi, t_l, forwards[t_idx], strikes[t_idx][atmIndex],
                                                             mktPrices[t_idx][atmIndex]), constraint);
        Optimizer initialOptimizer = new Brent(1000000, phiIter, 0.0, deltaT * phiBound, phiTol);
        initialOptimizer.SetInitialPoint(new double[1].Set(deltaT * phiBound / 10.0));
        Point optimum = initialOptimizer.Minimize(problem);
        mktIntPhi[t_idx] = currentIntPhi + optimum.Coordinate[0];
        currentIntPhi = mktIntPhi[t_idx];
      }
    }

    public double[] BuildParameters(double[] y) {
      // In short mode the optimizer sees three values, and rho and theta are inserted at indices 1
      // and 2. SetShort must therefore be called before the first Value.
      return isShort ? new double[] { y[0], fixedRho, fixedTheta, y[1], y[2] } : y;
    }

    public void SetShort(double rho, double theta) {
      isShort = true;
      fixedRho = rho;
      fixedTheta = theta;
    }

    private double[] maturities;
    private double[] forwards;
    private double[][] strikes;
    private double[][] weights;
    private double[][] mktPrices;
    private int nMaturities;
    private int[] atmIdx;
    private double[] mktIntPhi;
    private double phiTol;
    private int phiIter;
    private double fixedRho;
    private double fixedTheta;
    private bool relative = true;
    private bool isCall = true;
    private bool isTimeDependent;
    private bool isShort;
  }

  internal class HestonPhiObjective : Function {
    /// <summary>
    /// Everything independent of intPhi is computed once here: 32 Gauss-Legendre nodes on [0,
    /// 30/InfinityScale], the log characteristic values at 1+iu and iu, and their intPhi
    /// coefficients −0.5·p[0]²·(μ²−μ). Because the log value is linear in intPhi, each Brent
    /// evaluation then needs no further Riccati solves.
    /// </summary>
    public HestonPhiObjective(double[] p, double currentIntPhi_, double t, double f, double k, double mktPrice_) {
      currentIntPhi = currentIntPhi_;
      mktPrice = mktPrice_;
      psi = new HestonCharacteristic(t, p, 0.0);
      s2 = Math.Pow(p[0], 2.0);
      nInt = 32;
      double tailTol = 30;
      integrator = new GaussLegendre(nInt);
      fwd = f;
      strike = k;
      logMoneyness = Math.Log(strike / fwd);
      upBound = tailTol / psi.InfinityScale();
      integrator.Values(out glx, out glw, 0, upBound);
      coeff11 = new complex[nInt];
      coeff01 = new complex[nInt];
      baseLogPsi11 = new complex[nInt];
      baseLogPsi01 = new complex[nInt];
      for (int i = 0; i < nInt; i++) {
        complex mu1 = new complex(1.0, glx[i]);
        complex mu0 = new complex(0.0, glx[i]);
        coeff11[i] = -0.5 * s2 * (mu1 * mu1 - mu1);
        coeff01[i] = -0.5 * s2 * (mu0 * mu0 - mu0);
        baseLogPsi11[i] = BaseLogPsi(mu1);
        baseLogPsi01[i] = BaseLogPsi(mu0);
      }
      baseCall = 0.5 * (fwd - strike);
      fBar = fwd / Math.PI;
      kBar = strike / Math.PI;
    }

    /// <summary>
    /// x is the increment over the current interval. The objective is the absolute ATM pricing
    /// error once x is added to the integral accumulated so far.
    /// </summary>
    public override double Value(double x) { return Math.Abs(CallPrice(currentIntPhi + x) - mktPrice); }

    private double CallPrice(double intPhi) {
      double[] values1 = new double[nInt];
      double[] values2 = new double[nInt];
      for (int i = 0; i < nInt; i++) {
        double w = glx[i];
        complex logPsi11 = baseLogPsi11[i] - coeff11[i] * intPhi;
        complex logPsi01 = baseLogPsi01[i] - coeff01[i] * intPhi;
        // At node u the integrand is exp(Re)·sin(Im − u·ln(K/F))/u. The price is 0.5·(F − K) plus
        // F/π and K/π times the two quadratures.
        values1[i] = Math.Exp(logPsi11.R()) * Math.Sin(logPsi11.I() - w * logMoneyness) / w;
        values2[i] = Math.Exp(logPsi01.R()) * Math.Sin(logPsi01.I() - w * logMoneyness) / w;
      }
      double p1 = VectorAlgebra.InnerProduct(values1, glw);
      double p2 = VectorAlgebra.InnerProduct(values2, glw);
      return baseCall + fBar * p1 - kBar * p2;
    }

    private complex BaseLogPsi(complex mu) {
      complex psi1, psi2;
      psi.SolveRicatti(mu, out psi1, out psi2);
      // The sum of the two Riccati outputs serves as the log characteristic value; CallPrice
      // exponentiates its real part.
      return psi2 + psi1;
    }

    private double currentIntPhi;
    private double mktPrice;
    private GaussLegendre integrator;
    private HestonCharacteristic psi;
    private int nInt;
    private double s2;
    private double upBound;
    private double fwd;
    private double strike;
    private double logMoneyness;
    private double baseCall;
    private double fBar;
    private double kBar;
    private double[] glx;
    private double[] glw;
    private complex[] baseLogPsi11;
    private complex[] baseLogPsi01;
    private complex[] coeff11;
    private complex[] coeff01;
  }

  internal class HestonPhiConstraint : RangeConstraint {
    public HestonPhiConstraint(double deltaT, double phiBound, bool deathPenalty = true)
      : base(new double[1].Set(0.0), new double[1].Set(deltaT * phiBound), deathPenalty) { }
  }

  internal class HestonConstraintShort : RangeConstraint {
    public HestonConstraintShort(double theta_, double[] lwBounds, double[] upBounds) : base(lwBounds, upBounds) { theta = theta_; }

    public override Boolean Satisfied(double[] x) {
      Boolean satisfied = base.Satisfied(x);
      if (satisfied) {
        double kappa = x[1];
        double sigma = x[2];
        // The short vector holds kappa at index 1 and sigma at index 2, with theta fixed. A point
        // inside the box is still rejected when 2·kappa·theta < sigma².
        if(2*kappa*theta < sigma*sigma) { satisfied = false; }
      }
      return satisfied;
    }

    private double theta;
  }

  internal class HestonConstraint : RangeConstraint {
    public HestonConstraint(double[] lwBounds, double[] upBounds) : base(lwBounds, upBounds) { }

    public override Boolean Satisfied(double[] x) {
      Boolean satisfied = base.Satisfied(x);
      if (satisfied) {
        // In the full vector, kappa, theta and sigma are read from indices 2, 3 and 4. For
        // example, kappa = 1, theta = 0.04 and sigma = 0.3 fails because 0.08 < 0.09.
        double kappa = x[2];
        double theta = x[3];
        double sigma = x[4];
        if (2 * theta * kappa < sigma * sigma) { satisfied = false; }
      }
      return satisfied;
    }
  }
}
