/*
 * Fits the four CIR parameters to market swaption prices drawn from a volatility cube. The cube is
 * calibrated first, and its scheduler and swap curves feed both the fitted instruments and a
 * Jamshidian pricer. An optimizer then minimizes a target over those swaptions, within box bounds
 * and a CIR constraint. When requested, it also fills a report comparing market and model prices
 * and volatilities, which Report returns afterwards.
 */
using System;
using System.Collections.Generic;
using TalriTia.ClosedForms;
using TalriTia.Maths.Optimization;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Calibration of CIR model
 /// </summary>
 public class CIRCalibration:SR1FCalibration
 {
  CIRCalibrationReport report;

  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="swaptionCube_">Cube of volatilities of swaptions</param>
  /// <param name="config_">Configuration of the calibration</param>
  public CIRCalibration(VolatilityCube swaptionCube_,CIRCalibrationConfiguration config_):
   base(swaptionCube_,config_)
  {
   // Only swaption calibration is accepted, and the comparison ignores case, so "swaptions" is
   // also allowed.
   if(calibrationType.ToUpper()!="SWAPTIONS")
    throw new Exception("Calibration to "+calibrationType+" not supported in CIR model");
  }

  /// <summary>
  /// Calibrates the CIR model to the given volatility cube. Also the scheduler of swaptions
  /// is taken from the surface
  /// </summary>
  /// <param name="mktDate">Calibration date</param>
  /// <param name="calculateAll">Whether to calculate report</param>
  /// <returns></returns>
  public CIRVolatility Calibrate(Date mktDate,bool calculateAll)
  {
   // The cube has to be calibrated before its scheduler and curves are read, because those set up
   // both the fitted instruments and the pricer.
   swaptionCube.Calibrate(mktDate);
   IRSScheduler scheduler=swaptionCube.Scheduler();
   YieldCurve discCurve=swaptionCube.SwapDiscountCurve();
   YieldCurve projCurve=swaptionCube.SwapProjectionCurve();

   // Only one offset, 0.0, is requested from SetFittedInstruments.
   List<double> offsets=new List<double>();
   offsets.Add(0.0);
   SetFittedInstruments(mktDate,offsets);

   CIRCalibrationConfiguration cfg=(CIRCalibrationConfiguration)config;
   CIRJamshidianCalculator jam=new CIRJamshidianCalculator(cfg.ChiSquareApproximation);
   jam.SetConfiguration(scheduler,discCurve,projCurve,true);
   jam.SetInitialValues(mktDate,fittedExpiries,fittedMaturities);

   // The four parameters are ordered theta, x0, c, freq0 throughout, matching the bounds below and
   // the indices read by CIRConstraint.
   int nParameters=4;
   Optimizer optimizer=OptimizerFactory.Get(cfg.Optimizer,cfg.NumberIterations,nParameters);
   double[] initial=new double[]
   {
    0.1,     // theta
    0.05,    // x0
    0.0005,  // c
    0.0001   // freq0
   };
   double[] xMin=new double[]
   {
    0.05,    // theta
    0.01,    // x0
    0.0001,  // c
    1.0e-5   // freq0
   };
   double[] xMax=new double[]
   {
    1.0,     // theta
    1.0,     // x0
    0.1,     // c
    0.1      // freq0
   };

   optimizer.SetInitialPoint(initial);
   optimizer.SetInitializationRange(xMin,xMax);
   // CIRConstraint throws when CheckPositivity is true, so this calibration requires that setting
   // to be false.
   Constraint constraint=new CIRConstraint(xMin,xMax,cfg.CheckPositivity);

   int nCalibrationDates=fittedPrices.Length;
   int n=fittedPrices[0].Length;
   // Every fitted swaption gets weight 1.0. The row length n comes from the first expiry, so each
   // expiry is expected to hold the same number of options.
   double[][] lagrange=new double[nCalibrationDates][].SetSize(n).Set(1.0);
   CIRTarget target=new CIRTarget(jam,mktDate,fittedExpiries,fittedAnnuities,
    fittedStrikes,
    fittedPrices,lagrange);
   Fitness fitness=new Fitness(target,constraint,false);
   double[] optimum=optimizer.Minimize(fitness).Coordinate;
   CIRVolatility optimumPars=new CIRVolatility(new CIRParameters(optimum));

   // These stay null unless calculateAll is set, and only then are model prices recomputed at the
   // optimum.
   double[][] modelPrices=null;
   object[][] modelVols=null;
   if(calculateAll)
   {
    modelPrices=target.ModelPrices(optimum,out modelVols,true);
    report=new CIRCalibrationReport();
    report.OptimumParameters=new CIRParameters(optimum);
    report.FittedExpiries=new FittedExpiry[nCalibrationDates];
    for(int i=0;i<nCalibrationDates;++i)
    {
     FittedExpiry expiry=new FittedExpiry();
     expiry.Expiry=fittedExpiries[i];
     expiry.FittedOptions=new FittedOption[n];
     for(int j=0;j<n;++j)
     {
      FittedOption value=new FittedOption();
      value.Maturity=fittedMaturities[i][j];
      // Prices, strikes and volatilities are reported multiplied by 100, so a strike of 0.025
      // shows as 2.5.
      value.MarketPrice=fittedPrices[i][j]*100.0;
      value.Strike=fittedStrikes[i][j]*100.0;
      value.MarketVolatility=fittedVols[i][j]*100.0;
      value.ModelPrice=modelPrices[i][j]*100.0;
      value.PriceDifference=double.Parse(value.ModelPrice.ToString())-value.MarketPrice;
      double d;
      // If a model volatility does not parse as a number, d is left at 0 and no volatility
      // difference is reported.
      if(double.TryParse(modelVols[i][j].ToString(),out d))
      {
       value.ModelVolatility=d*100.0;
       value.VolatilityDifference=double.Parse(value.ModelVolatility.ToString())-value.MarketVolatility;
      }
      else
      {
       value.ModelVolatility=d;
       value.VolatilityDifference=null;
      }
      expiry.FittedOptions[j]=value;
     }
     report.FittedExpiries[i]=expiry;
    }
   }
   return optimumPars;
  }

  /// <summary>
  /// Report of the calibration
  /// </summary>
  /// <returns></returns>
  public CIRCalibrationReport Report()
  {
   // Returns null until Calibrate has run with calculateAll true.
   return report;
  }
 }
}
