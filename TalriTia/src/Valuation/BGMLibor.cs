using TalriTia.Trades;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Libor index in the BGM model
 /// </summary>
 public class BGMLibor:ModelLibor
 {
  double tStart;
  double tEnd;
  BGM model;
  BGMYieldCurve curve;

  /// <summary>
  /// Builds the index and sets its attributes
  /// </summary>
  /// <param name="index">Underlying leg contract</param>
  /// <param name="fixing_">Fixing date</param>
  /// <param name="valDate">Today</param>
  /// <param name="stateRank_">Number of deterministic state variables in the model</param>
  /// <param name="model_">Underlying model</param>
  public BGMLibor(Index index,Date fixing_,Date valDate,BGM model_,
   int stateRank_=0):base(index,fixing_,valDate,stateRank_)
  {
   ModelDayCounter dc=new ModelDayCounter();
   // Times use the model day counter from valDate, so tFix can be compared with the curve fixing
   // time.
   this.tFix=dc.YearFraction(valDate,fixing);
   this.tStart=dc.YearFraction(valDate,accStart);
   this.tEnd=dc.YearFraction(valDate,accEnd);
   this.model=model_;
  }

  /// <summary>
  /// Calculates the simple spanned forward rate in the path
  /// </summary>
  /// <param name="X">Unused</param>
  /// <returns></returns>
  public override double MCValue(double X)
  {
   // The simple forward is (P(start)/P(end)-1)/accrual, using the index accrual. With 0.99, 0.97
   // and 0.5 this gives about 0.0412.
   double delta0=curve.DiscountFactor(tStart);
   double delta1=curve.DiscountFactor(tEnd);
   return (delta0/delta1-1.0)/accrual;
  }

  /// <summary>
  /// Sets the location in the model grid
  /// </summary>
  /// <param name="idx">Index in the model grid</param>
  public override void SetTimeGridIndex(int idx)
  {
   base.SetTimeGridIndex(idx);
   // The base call sets timeGridIdx first. SetTimeGrid must already have run so that the modelled
   // curves exist.
   curve=model.GetCurve(timeGridIdx);
   if(!curve.FixingTime().EqualTo(tFix,1.0e-8))
    throw new System.Exception("Mismatch between curve and index fixing in BGM");
  }
 }
}
