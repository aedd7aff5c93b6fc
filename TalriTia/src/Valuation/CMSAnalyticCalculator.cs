using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Analytic pricing in a lognormal volatility surface for instruments with numerical methods
 /// </summary>
 public class CMSAnalyticCalculator:AnalyticCalculator
 {
  ISwaptionModel model;
  VolatilityCube cube;
  int numberStrikes;
  double confidence;
  double meanReversion;
  string ratioModel;
  string linearType;

  /// <summary>
  /// Build the instance
  /// </summary>
  /// <param name="model_">Model where it will be used</param>
  /// <param name="cube_">Volatility structure</param>
  public CMSAnalyticCalculator(ISwaptionModel model_,VolatilityCube cube_)
  {
   model=model_;
   cube=cube_;
   // These settings are fixed here and have no setters.
   numberStrikes=100;
   confidence=0.999999995;
   ratioModel="LSR";
   linearType="HullWhite";
   meanReversion=0.0;
  }

  /// <summary>
  /// Interface method to value the option
  /// </summary>
  /// <param name="pricing">Today</param>
  /// <param name="fixing">Fixing date of the option</param>
  /// <param name="strike">Strike of the option</param>
  /// <param name="isCall">True for calls</param>
  /// <param name="index">Underlying market reference</param>
  /// <returns></returns>
  protected override double Option(Date pricing,Date fixing,
   double strike,bool isCall,Index index)
  {
   // A new calculator is built on each call, and the fixing date is passed for both date
   // arguments.
   if(index is CMSIndex)
   {
    CMSCalculator calc=new CMSCalculator(numberStrikes,confidence,meanReversion,ratioModel,linearType);
    return calc.Option(model,pricing,fixing,fixing,(CMSIndex)index,strike,isCall);
   }
   else if(index is CMSSpreadIndex)
   {
    CMSSpreadCalculator calc=new CMSSpreadCalculator(numberStrikes,confidence,meanReversion,ratioModel,linearType);
    return calc.Option(model,pricing,fixing,fixing,(CMSSpreadIndex)index,strike,isCall);
   }
   else
    throw new System.Exception("Index "+index.Type+" not supported in calculation of option");
  }
 }
}
