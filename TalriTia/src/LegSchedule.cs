/*
 * Parallel arrays of fixing, accrual start, accrual end and pay dates with accrual fractions for
 * one leg, copied onto cash flows position by position. Length comes from Pay, so the other arrays
 * are read as if they matched it.
 */
using System;

namespace TalriTia
{
   using Trades;

   public class LegSchedule
      {
          //  Utility methods
          public void ScheduleCashFlows(CashFlow[] cfs)
          {
            int nCF = Length();

            // Each cash flow takes the schedule row at its own index, so the counts must agree.
            if (cfs.Length != nCF)
            {
               throw new Exception("Incompatible sizes between cash-flows and schedule");
            }

            for (int i = 0; i < nCF; i++)
            {
               cfs[i].Fixing   = Fixing[i];
               cfs[i].AccStart = AccrualStart[i];
               cfs[i].AccEnd   = AccrualEnd[i];
               cfs[i].Pay      = Pay[i];
               cfs[i].Acc      = Accrual[i];
            }
          }
        
        public int Length()
        {
            return Pay.Length;
        }
        //  Variables
        public Date[] Fixing { get; set; }
        public Date[] AccrualStart { get; set; }
        public Date[] AccrualEnd { get; set; }
        public Date[] Pay { get; set; }
        public double[] Accrual { get; set; }
   }
}
