/*
 * Decides, at each time step of a convertible pricer, whether the issuer calls and what the holder
 * then receives. The constructor turns the call schedule into parallel arrays of window times,
 * prices, triggers and types, and converts the notice and grace settings to year fractions.
 * CallPrice says whether a time falls in a window and at what cash amount. OptimumValue then
 * weighs that call value against the value without a call, using a hard-call test or a soft
 * trigger with simple, Levy-shifted or Monte Carlo N-out-of-M grace. The Monte Carlo case reads
 * Gaussian draws that the constructor prepares only for that grace type.
 */
using System;

namespace TalriTia
{
   using ClosedForms;
   using Maths;
   using Maths.Functions;
   using Valuation;

   namespace Trades
   {
      public class CallHandler
      {
         /// <summary>
         /// Each window is measured in model year fractions from valDate; price, trigger and type
         /// go into arrays that share its index.
         /// </summary>
         public CallHandler(CallClause clause, Date valDate,
            TalriTia.Valuation.DefaultModel model, double faceValue_)
         {
            CallWindow[] schedule = clause.Schedule;
            int n = schedule.Length;

            tCallStart = new double[n];
            tCallEnd = new double[n];
            callPrices = new double[n];
            callTriggers = new double[n];
            callTypes = new string[n];

            for (int i = 0; i < n; i++)
            {
               CallWindow window = schedule[i];

               tCallStart[i] = modelDayCount.YearFraction(valDate, window.Start);

               tCallEnd[i] = modelDayCount.YearFraction(valDate, window.End);

               callPrices[i] = window.Price;

               callTriggers[i] = window.Trigger;

               callTypes[i] = window.Type;
            }

            cpnOnCall = clause.ReceiveCoupon.ToBool();

            faceValue = faceValue_;

            noticePeriod = clause.NoticePeriod;
            modelNotice = model.ModelNoticePeriod.ToBool();
            // Notice days over 365.25 days a year, e.g. 30 days gives about 0.0821.
            tNotice = (double)noticePeriod/365.25;
            graceN = clause.GraceN;
            graceOutOfM = clause.GraceOutOfM;
            // Deviation used to raise the trigger under Levy grace; with graceN = 1 the arcsine is
            // 0, the inverse normal of 0.5 is 0, so graceDev is 0 and the trigger is unchanged.
            graceDev = 
               Math.Sqrt((double)graceOutOfM/365.25)
               *NormalFunction.CumulativeInverse(
                  0.5 + Math.Asin(Math.Sqrt((double)(graceN - 1)/(double)graceOutOfM))/Math.PI);
            nMC = 200;
            graceType = model.GracePeriodType;
            // Gaussian draws exist only after this branch, and NOutOfM depends on them.
            if (graceType == "MonteCarlo")
            {
               SetMonteCarloGrace();
            }
            // Span of the M - 1 steps after the first observation; NOutOfM divides it by M - 1,
            // giving steps of 1/365.25.
            tEffGrace = ((double)graceOutOfM - 1.0)/365.25;
         }

         public double CallPrice(
            double t,
            double currentCoupon,
            out bool isCallable,
            out double trigger,
            out string type)
         {
            int i;
            // IsIn reports whether t lies in a window, within epsilon, and its index in i.
            // Example: faceValue 100, price 1.05 and a coupon of 2 received on call give 107;
            // outside all windows every output is zero or empty.
            isCallable = TimeGridTools.IsIn(t, tCallStart, tCallEnd, out i, epsilon);
            double callPrice = isCallable ? callPrices[i] : 0.0;
            trigger = isCallable ? callTriggers[i] : 0.0;
            type = isCallable ? callTypes[i] : "";
            double coupon = cpnOnCall ? currentCoupon : 0.0;
            return isCallable ? faceValue*callPrice + coupon : 0.0;
         }

         public double OptimumValue(
            double comparisonValue,
            double spot,
            double ito,
            double dt,
            double riskFreeDisc,
            double repo,
            double conversionCoupon,
            double Cr,
            double fullCallPrice,
            double callTrigger,
            string callType)
         {
            double noticeValue = 0.0;
            // The holder's option during the notice period is priced with the Black formula on
            // spot, strike (fullCallPrice - conversionCoupon)/Cr, riskFreeDisc/dt as the rate and
            // volatility sqrt(2*ito/dt), scaled by Cr.
            if (modelNotice && noticePeriod > 0)
            {
               double convPrice = (fullCallPrice - conversionCoupon)/Cr;
               double discount = Math.Exp(-riskFreeDisc/dt*tNotice);
               double fwd = spot;  //  Conversion bond pricer uses risk-adjusted model
               double vol = Math.Sqrt(2.0*ito/dt);

               noticeValue =
                  Cr*discount*BlackFormula.Price(fwd, convPrice, vol*Math.Sqrt(tNotice), true);
            }
            // Value to the holder if called: call price plus any notice option.
            double bbNoticeValue = fullCallPrice + noticeValue;

            // x weights the called value against comparisonValue: 1, 0 or a Monte Carlo fraction.
            // Example: hard call, bbNoticeValue 105 below comparisonValue 110 gives x = 1 and
            // returns 105.
            double x = 0.0;
            if (callType == "Hard")
            {
               x = bbNoticeValue < comparisonValue ? 1.0 : 0.0;
            }
            else
            {
               string gracePeriodType = graceType;
               double trigger = callTrigger;
               double vol = Math.Sqrt(2.0*ito/dt);
               // Levy grace raises the trigger and then behaves as Simple, e.g. trigger 130, vol
               // 0.3, graceDev 0.2 gives 137.8.
               if (gracePeriodType == "Levy")
               {
                  trigger = callTrigger*(1.0 + vol*graceDev);
                  gracePeriodType = "Simple";
               }
               // A soft call gets nonzero weight only when spot exceeds the trigger and the called
               // value is below comparisonValue.
               if (spot > trigger + epsilon)
               {
                  if (bbNoticeValue > comparisonValue - epsilon)
                  {
                     x = 0.0;
                  }
                  else
                  {
                     if (gracePeriodType == "Simple")
                     {
                        x = 1.0;
                     }
                     else if (gracePeriodType == "MonteCarlo")
                     {
                        x = NOutOfM(spot, riskFreeDisc/dt, repo, vol, callTrigger);
                     }
                     else
                     {
                        throw new Exception("Invalid Grace Period type: " + gracePeriodType);
                     }
                  }
               }
               else
               {
                  x = 0.0;
               }
            }
            return x*bbNoticeValue + (1.0 - x)*comparisonValue;
         }

         public double[] TimeGrid()
         {
            // Window starts and ends returned as one vector through MergeVectors.
            return VectorAlgebra.MergeVectors(tCallStart, tCallEnd);
         }

         private void SetMonteCarloGrace()
         {
            // One dimension per step after the first observation; each of the nMC Sobol points
            // becomes standard normals through the inverse cumulative normal, and the same draws
            // are reused by every NOutOfM call.
            int dimensions = graceOutOfM - 1;
            gaussian = new double[nMC][];
            TalriTia.Maths.RandomSequences.Sobol sobol1 = new TalriTia.Maths.RandomSequences.Sobol(dimensions, "JoeKuoD5", false);
            for (int i = 0; i < nMC; i++)
            {
               double[] randoms;
               sobol1.NextSequenceReal(out randoms);
               for (int j = 0; j < dimensions; j++)
               {
                  randoms[j] = NormalFunction.CumulativeInverse(randoms[j]);
               }
               gaussian[i] = randoms;
            }
         }
         public double NOutOfM(double S0, double r, double q, double s, double B)
         {
            // Share of nMC paths on which spot is above B on at least graceN of graceOutOfM
            // observations, the first being S0. Each step multiplies spot by drift*exp(vol*z), and
            // a path stops once graceN is reached; e.g. 150 winning paths of 200 give 0.75.
            double dt = tEffGrace/(double)(graceOutOfM - 1);
            double drift = Math.Exp(-((r - q) - 0.5*s*s)*dt);
            double vol = -s*Math.Sqrt(dt);
            int noOfWins = 0;
            for (int i = 1; i <= nMC; i++)
            {
               int nUp = 0;
               double spot = S0;
               if (spot > B)
               {
                  nUp++;
               }
               if (nUp >= graceN)
               {
                  noOfWins++;
               }
               else
               {
                  for (int j = 0; j < (graceOutOfM - 1); j++)
                  {
                     spot *= drift*Math.Exp(vol*gaussian[i - 1][j]);
                     if (spot > B)
                     {
                        nUp++;
                     }
                     if (nUp >= graceN)
                     {
                        noOfWins++;
                        break;
                     }
                  }
               }
            }
            return (double)noOfWins/(double)nMC;
         }
         /// <summary>
         /// Per-window arrays, all indexed by schedule position.
         /// </summary>
         private double[] tCallStart;
         private double[] tCallEnd;
         private double[] callPrices;
         private double[] callTriggers;
         private string[] callTypes;
         private const double epsilon = 1.0E-008;
         private const double spotEpsilon = 1.0E-008;
         /// <summary>
         /// Monte Carlo path count, set to 200 by the constructor.
         /// </summary>
         private int nMC;
         /// <summary>
         /// Normal draws per path and step, built only for Monte Carlo grace.
         /// </summary>
         private double[][] gaussian;
         private bool modelNotice;
         private int noticePeriod;
         private double tNotice;
         private int graceN;
         private int graceOutOfM;
         private double graceDev;
         private double tEffGrace;
         private string graceType;
         private bool cpnOnCall;
         private double faceValue;
         /// <summary>
         /// Gives the model year fractions used for the call window times.
         /// </summary>
         private DayCounter modelDayCount = new ModelDayCounter();
      }
   }
}
