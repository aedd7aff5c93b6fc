/*
 * Static schedule builders: AccrualSchedule turns effective and maturity dates into adjusted
 * accrual periods, and pay dates, fixing dates and accrual fractions are then derived from those
 * arrays. Rolls run backward from maturity or forward from the effective date, and any leftover
 * stub falls at the far end. End-of-month variants move dates to month end before business-day
 * adjustment, and outputs come back in date order, parallel by index.
 */
using System;
using System.Collections.Generic;

namespace TalriTia
{
    public class ScheduleCalculator
    {
        //  Utility methods
        public static void AccrualSchedule(
            Date effDate,
            Date mtyDate,
            Period tenor,
            string roll,
            Calendar cdr,
            BusinessDayConvention bsd,
            out Date[] accS,
            out Date[] accE)
        {
            List<Date> accSV = new List<Date>();
            List<Date> accEV = new List<Date>();

            bool bckwd;
            // Only these four roll strings are accepted; any other throws.
            if (roll == "Backward" || roll == "Backward(EndOfMonth)")
            {
                bckwd = true;
            }
            else if (roll == "Forward" || roll == "Forward(EndOfMonth)")
            {
                bckwd = false;
            }
            else
            {
                throw new Exception("Invalid schedule type");
            }

            if (mtyDate < effDate)
            {
                throw new Exception("The maturity should be later than the effective date");
            }

            // Unadjusted schedule
            Period speriod = tenor;
            // Each date is maturity minus k tenors rather than a step from the previous date, so
            // day-of-month clamping does not compound; periods are collected latest first.
            if (bckwd)
            {
                // Backward from the maturity
                Date sd = mtyDate - speriod;
                Date ed = mtyDate;
                while (sd >= effDate)
                {
                    accSV.Add(sd);
                    accEV.Add(ed);
                    ed = sd;
                    speriod += tenor;
                    sd = mtyDate - speriod;
                }
                // Leftover front stub: for month-or-longer tenors a gap ed - effDate of at most 5
                // is merged by moving the earliest start to effDate, otherwise a stub is added.
                // E.g. a 3M tenor to 1 July: effDate 28 March gives first period 28 March to 1
                // July; 10 January adds stub 10 January to 1 April.
                if (ed != effDate)
                {
                    if (tenor.units() != TimeUnit.Weeks
                        && tenor.units() != TimeUnit.Days
                        && ed - effDate <= 5)
                    {
                        accSV[accSV.Count - 1] = effDate;
                    }
                    else
                    {
                        // Add the final stub accrual period
                        accSV.Add(effDate);
                        accEV.Add(ed);
                    }
                }
            }
            else
            {
                // Forward from the effective date
                Date ed = effDate;
                Date sd = effDate + speriod;
                // Forward uses effective date plus k tenors likewise, leaving any stub at the
                // maturity end.
                while (sd <= mtyDate)
                {
                    accSV.Add(ed);
                    accEV.Add(sd);
                    ed = sd;
                    speriod += tenor;
                    sd = effDate + speriod;
                }
                if (ed != mtyDate)
                {
                    // Add the final stub accrual period
                    accSV.Add(ed);
                    accEV.Add(mtyDate);
                }
            }

            int nacc = accSV.Count;

            // In case of end-of-month roll, fix the dates promoting them to the end of the month
            if (Date.isEndOfMonth(mtyDate) && roll == "Backward(EndOfMonth)"
               || Date.isEndOfMonth(effDate) && roll == "Forward(EndOfMonth)")
            {
                for (int i = 0; i < nacc; i++)
                {
                    if (bckwd && i != nacc - 1 || !bckwd && i != 0)
                    {
                        accSV[i] = Date.endOfMonth(accSV[i]);
                    }
                    if (bckwd || i != nacc - 1)
                    {
                        accEV[i] = Date.endOfMonth(accEV[i]);
                    }
                }
            }

            // Adjustment follows promotion, so promoted dates still land on business days.
            for (int i = 0; i < nacc; i++)
            {
                accSV[i] = cdr.adjust(accSV[i], bsd.Type());
                accEV[i] = cdr.adjust(accEV[i], bsd.Type());
            }

            if (bckwd)
            {
                // Backward periods were built latest first; sorting restores date order.
                accSV.Sort();
                accEV.Sort();
            }

            accS = accSV.ToArray();
            accE = accEV.ToArray();
        }

        /// <summary>
        /// Pay dates follow accrual ends for Arrear payment and accrual starts otherwise. A
        /// nonzero delay advances them on the calendar with the given convention.
        /// </summary>
        public static Date[] PaymentSchedule
           (Date[] accStart, 
           Date[] accEnd, 
           Period payDelay, 
           Calendar cdr, 
           BusinessDayConvention bsd, 
           PaymentType paymentType)
        {
            Date[] pay = null;

            if (payDelay.length() == 0)
            {
                if (paymentType == PaymentType.Arrear)
                {
                    pay = accEnd.Copy();
                }
                else
                {
                    pay = accStart.Copy();
                }
            }
            else
            {
                int n = accStart.Length;
                pay = new Date[n];

                for (int i = 0; i < n; i++)
                {
                    if (paymentType == PaymentType.Arrear)
                    {
                        pay[i] = cdr.Advance(accEnd[i], payDelay, bsd, false);
                    }
                    else
                    {
                        pay[i] = cdr.Advance(accStart[i], payDelay, bsd, false);
                    }
                }
            }

            return pay;
        }

        public static Date[] FixingSchedule
           (Date[] accStart, 
           Period fixingTerm, 
           Calendar cdr, 
           BusinessDayConvention bsd)
        {
            Date[] fixing = null;

            // A zero fixing term fixes on accrual starts; otherwise each start is moved back by
            // the term on the calendar.
            if (fixingTerm.length() == 0)
            {
                fixing = accStart.Copy();
            }
            else
            {
                int n = accStart.Length;
                fixing = new Date[n];

                for (int i = 0; i < n; i++)
                {
                    fixing[i] = cdr.Advance(accStart[i], -fixingTerm, bsd, false);
                }
            }
            return fixing;
        }

        /// <summary>
        /// Year fraction of each period under the given day count.
        /// </summary>
        public static double[] Accruals(Date[] accS, Date[] accE, DayCounter dayCount)
        {
            int nacc = accS.Length;
            double[] accrual = new double[nacc];

            for (int i = 0; i < nacc; i++)
            {
                accrual[i] = dayCount.YearFraction(accS[i], accE[i]);
            }

            return accrual;
        }
    }
}
