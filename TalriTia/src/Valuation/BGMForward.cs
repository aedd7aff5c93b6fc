using System;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Single forward rate simulated in the BGM model
 /// </summary>
 public class BGMForward
 {
  double tFixing;
  double tAccStart;
  double tAccEnd;
  double acc;
  /// <summary>
  /// Holds the value on the current path; SetValue overwrites it for each path.
  /// </summary>
  double mcValue;
  Date fixing;
  Date accStart;
  Date accEnd;

  /// <summary>
  /// Builds the forward rate
  /// </summary>
  /// <param name="valDate_">Today</param>
  /// <param name="fixing_">Fixing date</param>
  /// <param name="accStart_">Start of accrual period</param>
  /// <param name="accEnd_">End of accrual period</param>
  /// <param name="acc_">Accrual fraction</param>
  public BGMForward(Date valDate_,Date fixing_,Date accStart_,Date accEnd_,double acc_)
  {
   Date valDate=valDate_;
   fixing=fixing_;
   accStart=accStart_;
   accEnd=accEnd_;
   acc=acc_;
   // Accrual may not start before fixing and must have positive length and fraction; otherwise
   // this throws.
   if(accStart<fixing || accEnd<=accStart || acc<=0.0)
    throw new Exception("Invalid forward rate in BGM model");

   // Times use the model day counter from valDate, the same basis as the curve fixing times they
   // are compared against.
   tFixing=new ModelDayCounter().YearFraction(valDate,fixing);
   tAccStart=new ModelDayCounter().YearFraction(valDate,accStart);
   tAccEnd=new ModelDayCounter().YearFraction(valDate,accEnd);
  }

  /// <summary>
  /// Time to fixing
  /// </summary>
  /// <returns></returns>
  public double FixingTime()
  {
   return tFixing;
  }

  /// <summary>
  /// Time to start of accrual
  /// </summary>
  /// <returns></returns>
  public double AccStartTime()
  {
   return tAccStart;
  }

  /// <summary>
  /// Time to end of accrual
  /// </summary>
  /// <returns></returns>
  public double AccEndTime()
  {
   return tAccEnd;
  }

  /// <summary>
  /// Start date of accrual
  /// </summary>
  /// <returns></returns>
  public Date AccStart()
  {
   return accStart;
  }

  /// <summary>
  /// End date of accrual
  /// </summary>
  /// <returns></returns>
  public Date AccEnd()
  {
   return accEnd;
  }

  /// <summary>
  /// Accrual fraction
  /// </summary>
  /// <returns></returns>
  public double Accrual()
  {
   return acc;
  }

  /// <summary>
  /// Simulated value of the rate
  /// </summary>
  /// <returns></returns>
  public double MCValue()
  {
   return mcValue;
  }

  /// <summary>
  /// Sets the simulated value of the rate
  /// </summary>
  /// <param name="v">Value</param>
  public void SetValue(double v)
  {
   mcValue=v;
  }
 }
}
