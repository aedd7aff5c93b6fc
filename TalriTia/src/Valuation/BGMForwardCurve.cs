using System;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Yield curve built from the simulated forward rates, interpolating zero rates linearly
 /// </summary>
 public class BGMForwardCurve:BGMYieldCurve
 {
  double[] zGrid;
  bool extrapolationIsConstant=true;
  /// <summary>
  /// Zero rates are interpolated linearly on the relative grid, with constant extrapolation beyond
  /// its ends.
  /// </summary>
  LinearInterpolation interpolation=new LinearInterpolation(1.0000000000000002e-14);

  /// <summary>
  /// Sets the fixing time and the forwards alive on the curve
  /// </summary>
  /// <param name="tCurveFixing">Fixing time of the curve</param>
  /// <param name="allForwards">All forwards of the model</param>
  public override void Set(double tCurveFixing,BGMForward[] allForwards)
  {
   base.Set(tCurveFixing,allForwards);
   // zGrid can only be sized after base.Set has computed nGrid.
   zGrid=new double[nGrid];
  }

  /// <summary>
  /// Builds the zero rates on the grid from the forward rates
  /// </summary>
  public override void Build()
  {
   double fwd=forwardRates[0].MCValue();
   // With a stub, the first forward's rate also covers the gap from fixing to its accrual start.
   // Without one, its own accrual is used. For example, rate 0.04 and accrual 0.5 give df=1/1.02
   // and a zero rate of about 0.0396.
   double acc=hasStub ? rtGrid[1]-rtGrid[0] : forwardRates[0].Accrual();
   double df=1.0/(1.0+fwd*acc);
   zGrid[1]=-Math.Log(df)/rtGrid[1];
   // The point at relative time 0 would divide by zero, so the short end is flat at the first
   // rate.
   zGrid[0]=zGrid[1];
   for(int i=2;i<nGrid;++i)
   {
    // With a stub, grid point i maps to forward i-2, because forward 0 already spans points 1 and
    // 2. Otherwise it maps to forward i-1.
    int k=hasStub ? i-2 : i-1;
    fwd=forwardRates[k].MCValue();
    df/=1.0+fwd*forwardRates[k].Accrual();
    zGrid[i]=-Math.Log(df)/rtGrid[i];
   }
  }

  /// <summary>
  /// Discount factor
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  protected override double P(double t)
  {
   double rt=RelativeTime(t);
   return Math.Exp(-rt*interpolation.Interpolate(rt,rtGrid,zGrid,extrapolationIsConstant));
  }

  /// <summary>
  /// Zero rate
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  protected override double R(double t)
  {
   double rt=RelativeTime(t);
   return interpolation.Interpolate(rt,rtGrid,zGrid,extrapolationIsConstant);
  }
 }
}
