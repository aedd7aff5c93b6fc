using System;
using System.Collections.Generic;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Abstract yield curve seen at a fixing time of the BGM model
 /// </summary>
 public abstract class BGMYieldCurve
 {
  /// <summary>
  /// The curve as seen at tFixing, built lazily from the forwards still alive at that time.
  /// </summary>
  double tFixing;
  int firstAlive;
  bool isBuilt;

  /// <summary>
  /// True if the first grid point is not the start of accrual of the first forward
  /// </summary>
  protected bool hasStub;

  /// <summary>
  /// Grid of times relative to the fixing time
  /// </summary>
  protected double[] rtGrid;

  /// <summary>
  /// Size of the grid
  /// </summary>
  protected int nGrid;

  const double eps=1e-08;

  /// <summary>
  /// Number of forwards alive
  /// </summary>
  protected int nForwards;

  /// <summary>
  /// Forwards alive
  /// </summary>
  protected BGMForward[] forwardRates;

  DayCounter modelDayCount=new ModelDayCounter();

  /// <summary>
  /// Builds the curve from the current forward rates
  /// </summary>
  public abstract void Build();

  /// <summary>
  /// Discount factor
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  protected abstract double P(double t);

  /// <summary>
  /// Zero rate
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  protected abstract double R(double t);

  /// <summary>
  /// Sets the fixing time and the forwards alive on the curve
  /// </summary>
  /// <param name="tCurveFixing">Fixing time of the curve</param>
  /// <param name="allForwards">All forwards of the model</param>
  public virtual void Set(double tCurveFixing,BGMForward[] allForwards)
  {
   tFixing=tCurveFixing;
   List<BGMForward> alive=new List<BGMForward>();
   for(int i=0;i<allForwards.Length;++i)
   {
    // A forward fixing at the curve time, within eps, counts as alive.
    if(allForwards[i].FixingTime()>tFixing-eps)
     alive.Add(allForwards[i]);
   }
   forwardRates=alive.ToArray();
   nForwards=forwardRates.Length;
   // This assumes dead forwards form a prefix of allForwards, that is, allForwards is ordered by
   // fixing.
   firstAlive=allForwards.Length-nForwards;

   List<double> grid=new List<double>();
   grid.Add(0.0);
   // At least one forward must be alive, or this access fails.
   double tStart=forwardRates[0].AccStartTime();
   // hasStub fixes the grid layout that Build relies on: with a stub, the grid has one extra point
   // at the first accrual start.
   if(tStart.EqualTo(tFixing,eps))
   {
    hasStub=false;
   }
   else
   {
    hasStub=true;
    grid.Add(tStart-tFixing);
   }
   Date prevEnd=forwardRates[0].AccEnd();
   grid.Add(forwardRates[0].AccEndTime()-tFixing);
   for(int i=1;i<nForwards;++i)
   {
    // Accrual periods must be contiguous, so each one has to start on the previous end date.
    if(forwardRates[i].AccStart()!=prevEnd)
     throw new Exception("Inconsistent canonical grid in BGM model");
    grid.Add(forwardRates[i].AccEndTime()-tFixing);
    prevEnd=forwardRates[i].AccEnd();
   }
   rtGrid=grid.ToArray();
   nGrid=rtGrid.Length;
  }

  /// <summary>
  /// Time relative to the fixing time of the curve
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  protected double RelativeTime(double t)
  {
   double rt=t-tFixing;
   // Small negative values within eps come from rounding. They are tolerated and returned
   // unchanged.
   if(rt< -eps)
    throw new Exception("Negative time in BGM yield curve");
   return rt;
  }

  /// <summary>
  /// Discount factor, building the curve if necessary
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  public double DiscountFactor(double t)
  {
   // The curve is built on first use. Reset must be called after new forward values are set, or
   // stale rates are used.
   if(!isBuilt)
   {
    Build();
    isBuilt=true;
   }
   return P(t);
  }

  /// <summary>
  /// Zero rate, building the curve if necessary
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  public double ZeroRate(double t)
  {
   if(!isBuilt)
   {
    Build();
    isBuilt=true;
   }
   return R(t);
  }

  /// <summary>
  /// Marks the curve as needing to be built again
  /// </summary>
  public void Reset()
  {
   isBuilt=false;
  }

  /// <summary>
  /// Sets the simulated values of the forwards alive
  /// </summary>
  /// <param name="values">Values of all forwards</param>
  /// <param name="fAlive">Index of the first forward alive</param>
  public void SetForwardRates(double[] values,int fAlive)
  {
   // fAlive must equal the offset found in Set. values is indexed over all forwards, not only the
   // alive ones.
   if(fAlive!=firstAlive)
    throw new Exception("Mismatch in number of forwards in BGM");
   for(int i=0;i<nForwards;++i)
    forwardRates[i].SetValue(values[firstAlive+i]);
  }

  /// <summary>
  /// Fixing time of the curve
  /// </summary>
  /// <returns></returns>
  public double FixingTime()
  {
   return tFixing;
  }
 }
}
