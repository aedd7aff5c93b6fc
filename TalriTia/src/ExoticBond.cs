/*
 * Abstract bond with Bermudan call, target redemption (TARN) and discrete barrier clauses plus an
 * optional redemption principal leg. Set runs the bond setup, sets the barrier, marks the trade as
 * TARN when a TARN monitoring date is included, and builds an FX converter for the principal.
 * SetMarketData then refreshes the barrier and, for TARN trades, recomputes the coupon total
 * already fixed, which TARNSum returns.
 */
using System;

namespace TalriTia
{
   using Maths;
   using Valuation;

   namespace Trades
   {
      public abstract class ExoticBond : Bond
      {
          private bool outputBoundaries;
          private bool isTARN;
          private double tarnSum;
          private FXConverter legRedemptionPrincipalConverter;
          public bool IncludeRedemptionPrincipal { get; set; }
          public PrincipalPayment RedemptionPrincipalLeg { get; set; }
          public BermudanClause BermudanCall { get; set; }
          public TARNClause TargetRedemption { get; set; }
          public DiscreteBarrierClause DiscreteBarrier { get; set; }
          public override void Set(DataBase db, bool unique)
          {
              base.Set(db, unique);
              DiscreteBarrier.Set(db, unique);
              CheckNeedForPastFixings();

              // The converter maps the redemption principal's currency into the bond currency.
              if (IncludeRedemptionPrincipal)
              {
                  legRedemptionPrincipalConverter =
                      IndexFactory.GetFXConverter(RedemptionPrincipalLeg.Currency, Currency, db, unique);

                  legRedemptionPrincipalConverter.SetConversionDirection
                          (RedemptionPrincipalLeg.Currency, Currency);
              }
          }

          public override void SetMarketData(Date date, DataBase db)
          {
              base.SetMarketData(date, db);
              DiscreteBarrier.SetMarketData(date, db);

              if (isTARN)
              {
                  // Reset first so that repeated refreshes do not accumulate. Each fixed flow adds
                  // sign times fixing times notional times its accrual year fraction, e.g. 1 x
                  // 0.03 x 1,000,000 x 0.5 = 15,000.
                  tarnSum = 0.0;
                  foreach (CashFlow f in leg.CashFlows())
                  {
                      if (f.IsFixed())
                      {
                          tarnSum +=
                            f.Sign()
                              * f.FixingValue()
                              * f.Notional
                              * leg.Scheduler().DayCount.YearFraction(f.AccStart, f.AccEnd);
                      }
                  }
              }
          }
          protected override void Calibrate(Date date)
          {
              //  The discrete barrier index is not part of the leg, so it is calibrated explicitly here
              base.Calibrate(date);
              Index discreteBarrierIndex = DiscreteBarrier.Index();
              if (discreteBarrierIndex != null)
              {
                  discreteBarrierIndex.Calibrate(date);
              }
          }

          public double TARNSum()
          {
              if (isTARN)
              {
                  return tarnSum;
              }
              throw new Exception("TARN sum requested for non-TARN product");
          }

          private void CheckNeedForPastFixings()
          {
              //  Past fixings are only calculated by the leg when a TARN monitoring date is included,
              //  to avoid unnecessary calculations.  This function is hence called in Set().
              bool needPastFixings = false;

              // One included monitoring date is enough, and isTARN is only ever set to true.
              foreach (TARNMonitoring i in TargetRedemption.TARNSchedule)
              {
                  if (i.Include)
                  {
                      needPastFixings = true;
                      isTARN = true;
                      break;
                  }
              }

              if (needPastFixings)
              {
                  leg.SetCalculatePastFixings(true);
              }
          }

          /// <summary>
          /// Stored flag read back by GetOutputBoundaries.
          /// </summary>
          public void SetOutputBoundaries(bool outputOrNot)
          {
              outputBoundaries = outputOrNot;
          }

          public bool GetOutputBoundaries()
          {
              return outputBoundaries;
          }
          public FXConverter LegRedemptionFXConverter()
          {
              return legRedemptionPrincipalConverter;
          }
      }
   }
}
