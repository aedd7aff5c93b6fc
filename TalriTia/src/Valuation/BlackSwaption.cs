using System;
using System.Collections.Generic;
using System.Linq;
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Maths.Algebra;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Model where there is one independent Black volatility surface for each swap tenor
 /// These surfaces can be explicit or can be built from a SABR parameterization
 /// </summary>
 public class BlackSwaption:Model,ISwaptionModel
 {
  /// <summary>
  /// ID of the cube of volatilities
  /// </summary>
  public string VolatilityCubeID { get; set; }

  /// <summary>
  /// ID of the scheduler to find the swap contracts for calibration
  /// </summary>
  public string SchedulerID { get; set; }

  /// <summary>
  /// ID of the discounting curve for swaps
  /// </summary>
  public string SwapDiscCurveID { get; set; }

  /// <summary>
  /// ID of the underlying yield curve of swaps
  /// </summary>
  public string SwapProjCurveID { get; set; }

  /// <summary>
  /// List of calendars for advance in time
  /// </summary>
  public Calendars Calendars { get; set; }

  /// <summary>
  /// Business day convention for the advance
  /// </summary>
  public BusinessDayConvention BSD { get; set; }

  /// <summary>
  /// Type of the parameters given by the user (if parameters are given)
  /// </summary>
  public string GivenParameterType { get; set; }

  /// <summary>
  /// Parameters given by the user, one for each expiry (sorted from earliest to latest)
  /// and tenor (sorted from shortest to longest) and parameter type
  /// </summary>
  public CubeParameter[] Parameters { get; set; }

  /// <summary>
  /// Surface of SABR volatilities
  /// </summary>
  VolatilityCube volatilityCube;
  /// <summary>
  /// Set once alpha has been rescaled, so that Calibrate never divides it a second time.
  /// </summary>
  bool haveRescaledSABRparams;

  Period[] tenors;
  Period[] expiries;
  int nTenors,nExpiries;
  double[][][] parameters;
  Calendar cdr;
  IRSScheduler generator;
  YieldCurve swapDiscCurve;
  YieldCurve swapProjCurve;

  /// <summary>
  /// Sets parameters in this model
  /// </summary>
  /// <param name="db">Database</param>
  /// <param name="unique">Whether to use a deep copy of the database</param>
  public override void Set(DataBase db,bool unique)
  {
   base.Set(db,unique);

   if(CalibrateModel)
   {
    volatilityCube=
     (VolatilityCube)ImpliedVolatilityFactory.Get(VolatilityCubeID,db,unique);
   }
   else
   {
    List<CubeParameter[]> cubeList=new List<CubeParameter[]>();
    List<CubeParameter> list=new List<CubeParameter>();
    List<Period> expiriesList=new List<Period>();
    // This sentinel makes the first row open a new expiry group. Rows are grouped by consecutive
    // equal expiries, so equal expiries must be adjacent.
    Period prevExpiry=new Period("-1D");
    for(int i=0;i<Parameters.Length;++i)
    {
     CubeParameter p=Parameters[i];
     Period thisExpiry=p.Expiry;
     if(thisExpiry!=prevExpiry)
     {
      expiriesList.Add(thisExpiry);

      // A new expiry closes the previous group; the first row has none to close.
      if(i!=0)
       cubeList.Add(list.ToArray());
      list.Clear();
     }
     list.Add(p);
     prevExpiry=thisExpiry;
    }
    // The last group is closed after the loop. An empty Parameters array fails at the
    // first-element access further down.
    cubeList.Add(list.ToArray());

    nExpiries=cubeList.Count;
    expiries=new Period[nExpiries];
    // The tenor count and tenor labels come from the first expiry. Every other expiry must have
    // the same count or this throws, and is expected to list the tenors in the same order.
    nTenors=cubeList[0].Length;
    tenors=new Period[nTenors];
    // Layout is parameters[tenor][parameter 0..3][expiry].
    parameters=new double[nTenors][][].SetSize(
     4,nExpiries);
    for(int j=0;j<nExpiries;++j)
    {
     if(cubeList[j].Length!=nTenors)
      throw new Exception("Invalid parameter format");
     expiries[j]=cubeList[j][0].Expiry;
     for(int i=0;i<nTenors;++i)
     {
      parameters[i][0][j]=cubeList[j][i].P1;
      parameters[i][1][j]=cubeList[j][i].P2;
      parameters[i][2][j]=cubeList[j][i].P3;
      parameters[i][3][j]=cubeList[j][i].P4;
      if(j==0)
       tenors[i]=cubeList[j][i].Tenor;
     }
    }

    cdr=new Calendar(Calendars.ToList());
    volatilityCube=new VolatilityCube();
    // One SABR surface is created per tenor.
    volatilityCube.SetSurfaces(tenors,"SABR",cdr,BSD);
    // "Original" parameters get alpha rescaled in Calibrate using forward swap rates, which needs
    // the scheduler and swap curves. Other types are used as given.
    if(GivenParameterType=="Original")
    {
     generator=(IRSScheduler)SchedulerFactory.Get(SchedulerID,db,unique);
     swapDiscCurve=YieldCurveFactory.Get(SwapDiscCurveID,db,unique);
     swapProjCurve=YieldCurveFactory.Get(SwapProjCurveID,db,unique);
     this.haveRescaledSABRparams=false;
    }
    else
    {
     this.haveRescaledSABRparams=true;
    }
   }
  }

  /// <summary>
  /// Sets the market data in the model from the database
  /// </summary>
  /// <param name="d">Market date</param>
  /// <param name="db">Market database</param>
  public override void SetMarketData(Date d,DataBase db)
  {
   if(CalibrateModel)
   {
    volatilityCube.SetMarketData(d,db);
   }
   else if(swapDiscCurve!=null)
   {
    swapDiscCurve.SetMarketData(d,db);
    swapProjCurve.SetMarketData(d,db);
   }
  }

  /// <summary>
  /// Calibration of the model
  /// </summary>
  /// <param name="mktDate">Calibration date</param>
  public override void Calibrate(Date mktDate)
  {
   if(CalibrateModel)
   {
    volatilityCube.Calibrate(mktDate);
   }
   else
   {
    if(swapDiscCurve!=null)
    {
     swapDiscCurve.Calibrate(mktDate);
     swapProjCurve.Calibrate(mktDate);
    }
    double[] t=new double[nExpiries];
    ModelDayCounter dc=new ModelDayCounter();
    for(int j=0;j<nExpiries;++j)
    {
     // Expiry times come from advancing mktDate by each expiry period on the calendar.
     t[j]=dc.YearFraction(mktDate,cdr.Advance(mktDate,expiries[j],BSD,false));
    }

    for(int i=0;i<nTenors;++i)
    {
     if(GivenParameterType=="Original" &&
      !this.haveRescaledSABRparams)
     {
      for(int j=0;j<nExpiries;++j)
      {
       Date expiry=cdr.Advance(mktDate,expiries[j],BSD,false);
       Date maturity=generator.Leg1Generator().Maturity(expiry,tenors[i]);
       double fwd=generator.SwapRate(expiry,maturity,swapDiscCurve,swapProjCurve);

       double alpha=parameters[i][0][j];
       double beta=parameters[i][1][j];
       // alpha is divided by fwd^(1-beta). For alpha 0.2, beta 0.5 and fwd 0.04 this gives
       // 0.2/0.2=1.0.
       double alpha2=alpha/Math.Pow(fwd,1.0-beta);
       // The parameter is overwritten in place, so repeating this would rescale it again.
       parameters[i][0][j]=alpha2;
      }
     }
     SABRSurface surface=(SABRSurface)volatilityCube.ZeroSurface(i);
     surface.SetCalibratedParameters(t,parameters[i]);
    }

    // Rescaling uses the swap rates of the first Calibrate date only. Later calls only reload the
    // surfaces.
    haveRescaledSABRparams=true;
   }
  }

  /// <summary>
  /// Price of a swaption, calculated according to this model
  /// </summary>
  /// <param name="index">Underlying swap</param>
  /// <param name="valDate">Today</param>
  /// <param name="expiry">Expiry of the swaption</param>
  /// <param name="strike">Strike of the swaption</param>
  /// <param name="isPayer">True if it is meant to be a payer</param>
  /// <returns></returns>
  public double SwaptionForwardPrice(CMSIndex index,Date valDate,Date expiry,
                                     double strike,bool isPayer)
  {
   ModelDayCounter dc=new ModelDayCounter();
   double t=dc.YearFraction(valDate,expiry);

   Period tenor=index.Term();
   double fwdRate=index.Forward(expiry);
   // Volatility is looked up by moneyness, strike over forward; a zero forward makes this
   // undefined.
   double sigma=volatilityCube.Volatility(valDate,expiry,tenor,
    strike/fwdRate);
   double fwdAnn=index.Annuity(expiry);

   double disc=index.DiscountCurve().P(expiry);
   // Dividing the annuity by P(expiry) gives a price in forward terms at expiry. Black takes total
   // volatility sigma*sqrt(t).
   double fwdAnnity=fwdAnn/disc;
   return fwdAnnity*
    BlackFormula.Price(fwdRate,strike,sigma*Math.Sqrt(t),isPayer);
  }

  /// <summary>
  /// Black volatility for a swap CMS
  /// </summary>
  /// <param name="valDate">Today</param>
  /// <param name="expiry">Expiry</param>
  /// <param name="tenor">Swap tenor</param>
  /// <param name="x">Ratio of strike to forward swap rate</param>
  /// <returns></returns>
  public double BlackVolatility(Date valDate,Date expiry,Period tenor,double x)
  {
   return volatilityCube.Volatility(valDate,expiry,tenor,x);
  }

  /// <summary>
  /// Black volatility for a swap CMS
  /// </summary>
  /// <param name="index">CMS swap index</param>
  /// <param name="valDate">Today</param>
  /// <param name="expiry">Expiry</param>
  /// <param name="maturity">Swap maturity</param>
  /// <param name="strike">Strike</param>
  /// <returns></returns>
  public double BlackVolatility(CMSIndex index,
   Date valDate,Date expiry,Date maturity,double strike)
  {
   double fwdSwapRate=index.Forward(expiry);
   double sigma=volatilityCube.Volatility(valDate,expiry,maturity,strike/fwdSwapRate);
   return sigma;
  }

  /// <summary>
  /// Creates a cache of information used repeatedly in the calculation of swaption
  /// prices
  /// </summary>
  /// <param name="valDate">Today</param>
  /// <param name="expiry">Swap expiry</param>
  /// <param name="index">CMS swap index</param>
  public void SetCache(Date valDate,Date expiry,CMSIndex index)
  {
   // Must be called before the WithCache methods. Each call replaces the cache for a single expiry
   // and index.
   ModelDayCounter dc=new ModelDayCounter();
   cacheT=dc.YearFraction(valDate,expiry);
   Period tenor=index.Term();
   cacheFwdSwapRate=index.Forward(expiry);
   double fwdAnn=index.Annuity(expiry);
   double disc=index.DiscountCurve().P(expiry);
   cacheFwdAnnuity=fwdAnn/disc;
   volatilityCube.SetCache(valDate,expiry,tenor);
  }

  /// <summary>
  /// Calculation of a black swaption volatility but using the information previously
  /// cached
  /// </summary>
  /// <param name="x">Ratio of strike to forward swap rate</param>
  /// <returns></returns>
  public double BlackVolatilityWithCache(double x)
  {
   return volatilityCube.VolatilityWithCache(cacheT,x);
  }

  /// <summary>
  /// Calculation of a black swaption price but using the information previously
  /// cached
  /// </summary>
  /// <param name="strike">Strike</param>
  /// <param name="isPayer">True for a payer</param>
  /// <returns></returns>
  public double BlackPriceWithCache(double strike,bool isPayer)
  {
   double sigma=BlackVolatilityWithCache(strike/cacheFwdSwapRate);
   return cacheFwdAnnuity*BlackFormula.Price(cacheFwdSwapRate,
    strike,sigma*Math.Sqrt(cacheT),isPayer);
  }

  /// <summary>
  /// Gets an analytic calculator to model the index type
  /// </summary>
  /// <returns></returns>
  public override AnalyticCalculator AnalyticCalculator()
  {
   return new CMSAnalyticCalculator(this,volatilityCube);
  }

  // cached from method SetCache
  double cacheFwdSwapRate;
  /// <summary>
  /// Holds the annuity divided by the discount factor to expiry, as in SwaptionForwardPrice.
  /// </summary>
  double cacheFwdAnnuity;
  double cacheT;
 }
}
