using System;
using System.Collections.Generic;
using TalriTia.Market;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Processes;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
 /// <summary>
 /// LIBOR market model (BGM)
 /// </summary>
 public class BGM : InterestRateModel
 {
  /// <summary>
  /// The process is rebuilt on every Calibrate call from the current schedule, curve, calibSigma
  /// and rCorrelation.
  /// </summary>
  BGMProcess process;
  MultipleBrownianPath bm;
  ParametricCorrelation pCorrelation;
  LegScheduler legScheduler;
  IndexScheduler indexScheduler;
  BGMYieldCurve[] modelledCurves;
  YieldCurve projCurve;
  CapSurface capSurface;
  Period maxTenor=new Period("40Y");
  double[][] rCorrelation;
  int effectiveRank;
  Date calibrationDate;
  Date[] fixings;
  DayCounter modelDayCount=new ModelDayCounter();
  IndexSchedule indexSchedule;
  int projCurveIdx=-1;
  int capSurfaceIdx=-1;
  double[][] calibSigma;

  /// <summary>
  /// Type of discretization to be used
  /// </summary>
  public string DiscretizationType { get; set; }

  /// <summary>
  /// ID of cap surface
  /// </summary>
  public string CapSurfaceID { get; set; }

  /// <summary>
  /// Use market quoted caps and floors for calibration
  /// </summary>
  public bool UseCaps { get; set; }

  /// <summary>
  /// Use market quoted swaptions for calibration
  /// </summary>
  public bool UseSwaptions { get; set; }

  /// <summary>
  /// Name of the underlying projection yield curve
  /// </summary>
  public string ProjCurveID { get; set; }

  /// <summary>
  /// ID of the leg scheduler
  /// </summary>
  public string LegSchedulerID { get; set; }

  /// <summary>
  /// ID of the index scheduler
  /// </summary>
  public string IndexSchedulerID { get; set; }

  /// <summary>
  /// Indicator for using only the first factors of correlation matrix
  /// </summary>
  public bool ReduceRank { get; set; }

  /// <summary>
  /// Number of factors when rank reduced
  /// </summary>
  public int Rank { get; set; }

  /// <summary>
  /// Name of the correlation matrix type
  /// </summary>
  public string CorrelationType { get; set; }

  /// <summary>
  /// List of parameters to build the correlation matrix
  /// </summary>
  public double[] CorrelationParameters { get; set; }

  /// <summary>
  /// Sets the parameters of the model from the database
  /// </summary>
  /// <param name="db">Database</param>
  /// <param name="unique">Whether to use a deep copy of the data in the database</param>
  public override void Set(DataBase db, bool unique)
  {
   base.Set(db,unique);

   legScheduler=(LegScheduler)SchedulerFactory.Get(LegSchedulerID,db,unique);
   indexScheduler=(IndexScheduler)SchedulerFactory.Get(IndexSchedulerID,db,unique);
   projCurve=YieldCurveFactory.Get(ProjCurveID,db,unique);
   pCorrelation=CorrelationFactory.Get(CorrelationType,CorrelationParameters);

   // The expiry grid steps by the leg tenor up to maxTenor. With a step of 0.5 and a maximum of 40
   // it holds 0.5, 1.0, ..., 40.0.
   Period base_=legScheduler.Tenor;
   List<double> expiries=new List<double>();
   double totalM=maxTenor.YearFraction();
   double step=base_.YearFraction();
   double m=step;
   // The step is added repeatedly and rounding accumulates, so whether a point exactly at the
   // maximum is kept depends on the step.
   while(m<=totalM)
   {
    expiries.Add(m);
    m+=step;
   }
   double[] t=expiries.ToArray();

   double[][] correlationMatrix=pCorrelation.CorrelationMatrix(expiries.ToArray());
   // effectiveRank also sizes the Brownian driver and is returned by NumberFactors, so these three
   // must agree.
   if(ReduceRank)
   effectiveRank=Rank;
   else
   effectiveRank=t.Length;

   double[][] vectors;
   double[] eigenvalues;
   // Only the reduced matrix is kept. The eigenvectors and eigenvalues are discarded.
   rCorrelation=RankReduction.Reduce(correlationMatrix,effectiveRank,out vectors,out eigenvalues);

   // Calibrate rebuilds the fixing schedule whenever the market date differs from this value.
   calibrationDate=new Date("01/01/1900");
   // The cap surface is loaded only with UseCaps. SetMarketData and NeedsCalibration test the same
   // flag before touching it.
   if(UseCaps)
    capSurface=(CapSurface)ImpliedVolatilityFactory.Get(CapSurfaceID,db,unique);
  }

  /// <summary>
  /// Sets the market data in the model from the database
  /// </summary>
  /// <param name="date">Market date</param>
  /// <param name="db">Market database</param>
  public override void SetMarketData(Date date,DataBase db)
  {
   base.SetMarketData(date,db);
   projCurve.SetMarketData(date,db);
   if(UseCaps)
   capSurface.SetMarketData(date,db);
  }

  /// <summary>
  /// Indicators if recalibration is necessary
  /// </summary>
  /// <param name="date">Calibration date</param>
  /// <returns></returns>
  protected override bool NeedsCalibration(Date date)
  {
   // The swaption check runs only with UseSwaptions, because the base check reads the swaption
   // cube.
   bool thisSwaption=false;
   if(UseSwaptions)
    thisSwaption=base.NeedsCalibration(date);

   // Each source is calibrated and its index stored in a local before the results are combined. A
   // short-circuit || here would skip refreshing the later indices.
   projCurve.Calibrate(date);
   // The stored index starts at -1 and is replaced by the current one after every check.
   bool thisProjCurve=projCurve.IsRecalibrated(projCurveIdx);
   projCurveIdx=projCurve.CalibrationIdx();

   bool thisCap=false;
   if(UseCaps)
   {
    capSurface.Calibrate(date);
    thisCap=capSurface.IsRecalibrated(capSurfaceIdx);
    capSurfaceIdx=capSurface.CalibrationIdx();
   }
   return thisSwaption || thisCap || thisProjCurve;
  }

  /// <summary>
  /// Calibration of the model
  /// </summary>
  /// <param name="mktDate">Calibration date</param>
  public override void Calibrate(Date mktDate)
  {
   if(mktDate!=calibrationDate)
   {
    LegSchedule ls=legScheduler.Schedule(mktDate,maxTenor);
    fixings=ls.Fixing;
    indexSchedule=indexScheduler.Schedule(fixings,legScheduler.Tenor);
    // Accrual periods are chained: each start is reset to the previous end and its fraction
    // recomputed. This keeps the periods contiguous, which BGMYieldCurve.Set requires and throws
    // on otherwise.
    Date startAcc=indexSchedule.AccrualStart[0];
    for(int i=0;i<fixings.Length;++i)
    {
     Date endAcc=indexSchedule.AccrualEnd[i];
     indexSchedule.AccrualStart[i]=startAcc.Copy();
     indexSchedule.Accrual[i]=indexScheduler.DayCount.YearFraction(indexSchedule.AccrualStart[i],
      endAcc);
     startAcc=endAcc.Copy();
    }
   }
   if(NeedsCalibration(mktDate))
   {
    int n=fixings.Length;
    // This is an n x n matrix. Row i is flat at the cap volatility for the time to fixing i.
    calibSigma=new double[n][].Set(new double[n]);
    for(int i=0;i<n;++i)
    {
     double t=modelDayCount.YearFraction(mktDate,fixings[i]);
     double sigma=capSurface.Volatility(t,1.0);
     calibSigma[i]=new double[n].Set(sigma);
    }
   }

   process=new BGMProcess(mktDate,indexSchedule,projCurve,calibSigma,rCorrelation);
  }

  /// <summary>
  /// Initializes the brownian driver
  /// </summary>
  /// <param name="simulation">Monte Carlo engine</param>
  public override void SetMonteCarloSimulation(MCEngine simulation)
  {
   // The driver has effectiveRank factors, correlated through a Cholesky factor of the reduced
   // matrix.
   bm=new MultipleBrownianPath(simulation.BrownianPathType,effectiveRank);
   bm.SetByCorrelation(rCorrelation,"Cholesky");
  }

  /// <summary>
  /// Sets the time grid
  /// </summary>
  /// <param name="tGrid">Grid</param>
  /// <param name="isSubModel">True if this model is being used as a submodel of another larger model</param>
  public override void SetTimeGrid(double[] tGrid,bool isSubModel=false)
  {
   // The process grid must be set before the modelled curves are read from it. As a submodel, the
   // parent owns the driver's grid.
   process.SetDiscretizationGrid(tGrid);
   modelledCurves=process.ModelledCurves();
   if(!isSubModel)
    bm.SetTimeGrid(tGrid);
  }

  /// <summary>
  /// Used by the Monte Carlo engine to build each single simulation
  /// </summary>
  /// <param name="uniforms">Random sample</param>
  public override void BuildMonteCarloPath(double[] uniforms)
  {
   process.BuildMonteCarloPath(uniforms,bm);
  }

  /// <summary>
  /// Number of independent random factors in the model
  /// </summary>
  /// <returns></returns>
  public override int NumberFactors()
  {
   return effectiveRank;
  }

  /// <summary>
  /// Sets parameters in an index
  /// </summary>
  /// <param name="index">Index</param>
  /// <param name="fixing">Fixing date</param>
  /// <param name="valDate">Today date</param>
  /// <param name="stateRank">Number of (deterministic) state variables in the model</param>
  /// <returns></returns>
  public override ModelIndex SetIndex(Index index,Date fixing,Date valDate,int stateRank=0)
  {
   string type=index.Type;
   ModelIndex payer=null;
   if(type=="Libor")
   {
    payer=new BGMLibor(index,fixing,valDate,this,stateRank);
   }
   else
   {
    throw new Exception(type+" index not supported in chosen model: "+Type);
   }

   return payer;
  }

  /// <summary>
  /// Values a payoff via simulation
  /// </summary>
  /// <param name="payoff">Attributes of this payoff need to have been set
  /// via Prepare + SetIndex before calling</param>
  /// <returns></returns>
  public override double Rate(ModelPayoff payoff)
  {
   double r=payoff.MCCoupon(44.44);
   return r;
  }

  /// <summary>
  /// Gets the library of curves modelled
  /// </summary>
  /// <param name="idx">Curve index on the grid</param>
  /// <returns></returns>
  public BGMYieldCurve GetCurve(int idx)
  {
   // idx is the position on the time grid. BGMLibor checks that this curve's fixing matches its
   // own.
   return modelledCurves[idx];
  }

  /// <summary>
  /// Numeraire at some time in the simulation
  /// </summary>
  /// <param name="t">Time</param>
  /// <returns></returns>
  public override double Numeraire(double t)
  {
   return process.Numeraire(t);
  }

  /// <summary>
  /// Scaling factor for initial valuation curve
  /// </summary>
  /// <param name="curve">Valuation curve</param>
  /// <param name="t">Horizon</param>
  /// <returns></returns>
  public override double InitialScaling(ZeroCurve curve,double t)
  {
   ZeroCurve z0=projCurve.ZeroCurve();
   double tMax=process.TMax();

   // This equals z0.P(tMax) rescaled by the ratio of the two curves at t. With z0.P(tMax)=0.5,
   // curve.P(t)=0.95 and z0.P(t)=0.96 it gives about 0.4948.
   return z0.P(tMax)*curve.P(t)/(z0.P(t));
  }
 }
}
