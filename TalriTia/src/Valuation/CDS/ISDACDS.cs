using System;
using System.Linq;
using TalriTia.Market;
using YieldCurve = TalriTia.Market.YieldCurve;
using TalriTia.Trades;
using TalriTia.Maths;

namespace TalriTia.Valuation.CDS
{
    /// <summary> 
    /// Implementation of the ISDA CDS model. 
    /// 
    /// <para>For the specification of the ISDA model see "Note on the integration 
    /// of Hazard Rates" (2010) http://www.isda.org/researchnotes/pdf/Hazard-Curve-20100104.pdf 
    /// and "Mark to Market Formula". CDS Swaptions 
    /// (2010) http://www.cdsmodel.com/cds-model-files/cds-model-formula.html</para>
    /// <para>The main ISDA model wrinkles are: (i) Rounding Conventions to achieve Accrued Interest;
    ///  (ii) Use of Simple Credit and Discount Compounding.</para>
    /// </summary>
    public class ISDACDS : CDSModel
    {
        ModelDayCounter dayCount = new ModelDayCounter();

        Date[] dates;
        double[] times;

        double[] discBonds;
        double[] discForwards;

        double[] survBonds;
        double[] dfltIntensity;

        #region ************************* Methods *************************************
        /// <summary>
        /// Builds one grid from valDate and both curves' pillars. On each interval it fixes a
        /// constant discount rate and default intensity, so every integral piece has closed-form
        /// values.
        /// </summary>
        public override void SetCurves(YieldCurve discCurve_, YieldCurve credCurve_, Date valDate)
        {
            base.SetCurves(discCurve_, credCurve_, valDate);

            Date[] discDates, credDates;
            double[] discTimes, credTimes;
            discCurve.Pillars(out discDates, out discTimes);
            credCurve.Pillars(out credDates, out credTimes);

            dates = new Date[1];
            dates[0] = valDate;
            dates = VectorAlgebra.MergeVectors(dates, discDates);
            dates = VectorAlgebra.MergeVectors(dates, credDates);
            // Duplicates are removed so no interval has zero length, which would divide by zero
            // below.
            dates = dates.RemoveDuplicates();
            Array.Sort(dates);

            int n = dates.Length;
            times = new double[n];
            for (int i = 0; i < n; i++)
                times[i] = dayCount.YearFraction(valDate, dates[i]);

            discBonds = new double[n];
            survBonds = new double[n];
            for (int i = 0; i < n; i++)
            {
                discBonds[i] = discCurve.P(dates[i]);
                survBonds[i] = credCurve.P(dates[i]);
            }

            discForwards = new double[n];
            dfltIntensity = new double[n];
            for (int i = 0; i < n - 1; i++)
            {
                double dt = dayCount.YearFraction(dates[i], dates[i + 1]);
                // Flat rate over the interval. For example, P going from 0.99 to 0.98 over 0.5y
                // gives -ln(0.98 / 0.99) / 0.5 = 2.03%.
                discForwards[i] = -Math.Log(discBonds[i + 1] / discBonds[i]) / dt;
                dfltIntensity[i] = -Math.Log(survBonds[i + 1] / survBonds[i]) / dt;
            }

            // The last interval reuses the previous rates; at least two distinct dates are needed,
            // or n - 2 is out of range.
            discForwards[n - 1] = discForwards[n - 2];
            dfltIntensity[n - 1] = dfltIntensity[n - 2];
        }

        /// <summary>
        /// Defaultable bond calculation
        /// </summary>
        public override double D2(Date valDate, Date settleDate, FixCashFlow cashFlow, bool bFirstCf, bool bLastCf)
        {
            // Protection-side integral over the period; the start is clamped to valDate.
            Date startDate = cashFlow.AccStart;

            // Adjust cash-flow to legacy conventions
            if (bFirstCf)
                startDate = startDate - 1;

            if (startDate < valDate)
                startDate = valDate;

            return Integrate(valDate, settleDate, startDate, cashFlow.AccEnd, 2, bLastCf);
        }

        /// <summary>
        /// Defaultable annuity calculation
        /// </summary>
        public override double D3(Date valDate, Date settleDate, FixCashFlow cashFlow, bool bFirstCf, bool bLastCf)
        {
            // Coupon-side integral scaled by coupon * accrual / dcf. The first period starts no
            // earlier than valDate.
            Date startDate = cashFlow.AccStart;
            if (bFirstCf && cashFlow.AccStart <= valDate)
                startDate = valDate;

            Date endDate = cashFlow.AccEnd;
            double dcf = dayCount.YearFraction(startDate, endDate);
            // The last period counts one extra day, matching the extra day C adds to the final
            // piece.
            if (bLastCf)
                dcf = dayCount.YearFraction(startDate, endDate + 1);

            return (cashFlow.Coupon / 10000) * cashFlow.Acc / dcf * Integrate(valDate, settleDate, startDate, endDate, 3, bLastCf);
        }

        /// <summary>
        /// Splits [start, end] at grid dates so each piece uses one rate pair. Only the piece
        /// ending at end carries bLastCf. end must be after valDate; past the last grid date the
        /// last interval's rates carry on.
        /// </summary>
        private double Integrate(Date valDate, Date settleDate, Date start, Date end, int dType, bool bLastCf = false)
        {
            if (end <= valDate)
                throw new Exception("Past cash-flow should not be included in calculation");

            // Grid interval holding start; clamped to 0 when start precedes the first date.
            int i_tS = Math.Max(dates.UpperBound(start) - 1, 0);

            bool bLastIntegral = false;
            double integralValue = 0;
            if (i_tS + 1 < dates.Length && dates[i_tS + 1] <= end)
            {
                bLastIntegral = bLastCf && dates[i_tS + 1] == end;
                integralValue = IntegratePiece(valDate, settleDate, start, dates[i_tS + 1], i_tS, start, dType, bLastIntegral);
            }
            else
            {
                bLastIntegral = bLastCf;
                integralValue = IntegratePiece(valDate, settleDate, start, end, i_tS, start, dType, bLastIntegral);
            }

            int i;
            // Whole grid intervals lying inside the period.
            for (i = i_tS + 1; i + 1 < dates.Length && dates[i + 1] <= end; i++)
            {
                bLastIntegral = bLastCf && dates[i + 1] == end;
                integralValue = integralValue + IntegratePiece(valDate, settleDate, dates[i], dates[i + 1], i, start, dType, bLastIntegral);
            }

            // Leftover stub from the last grid date inside the period up to end.
            if (i < dates.Length && dates[i] < end)
            {
                bLastIntegral = bLastCf;
                integralValue = integralValue + IntegratePiece(valDate, settleDate, dates[i], end, i, start, dType, bLastIntegral);
            }

            return integralValue;
        }

        /// <summary>
        /// Piece value = discount times survival at the piece start (1 before valDate) times
        /// intensity times a closed-form integral. It is rebased to settleDate unless valDate is
        /// past it.
        /// </summary>
        private double IntegratePiece(Date valDate, Date settleDate, Date d1, Date d2, int i, Date start, int dType, bool bLastIntegral = false)
        {
            double res = 0;
            double dfltRate = dfltIntensity[i];
            double discRate = discForwards[i];

            Date d = d1;
            double df;
            if (d1 < valDate)
                df = 1.0;
            else
                df = discCurve.P(d) * credCurve.P(d);

            df /= valDate > settleDate ? 1.0 : discCurve.P(settleDate);

            if (dType == 2)
            {
                double dt = dayCount.YearFraction(d1, d2);
                res = df * dfltRate * B(discRate + dfltRate, dt);
            }
            else if (dType == 3)
            {
                double C_int = C(valDate, discRate + dfltRate, d1, d2, start, bLastIntegral);
                res = df * dfltRate * C_int;
            }
            else
                throw new Exception("Invalid integral type in ISDA CDS model");

            return res;
        }

        // B function in C++ ISDA model
        private double B(double a, double dt)
        {
            double t = 0;
            // Near a zero rate the closed form becomes 0/0, so its limit dt is used. For example,
            // a = 0.05 and dt = 1 gives 0.9754.
            if (Math.Abs(a) < 1e-6)
                t = dt;
            else
                t = (1 - Math.Exp(-a * (dt))) / a;
            return t;
        }

        /// <summary>
        /// Accrued-premium integral over one piece, with times measured from the start of the
        /// cash-flow accrual.
        /// </summary>
        private double C(Date valDate, double a, Date d1, Date d2, Date dTs, bool bLastIntegral)
        {
            // Half an accrual day
            double etaStart = dayCount.YearFraction(d1, d1 + 1) / 2;

            // The C function is optionally called with the end of the cash-flow discounting accrual
            if (bLastIntegral)
                d2 = d2 + 1;

            // Time between end of integral period and start of CDS cash flow accrual
            double t_d1 = dayCount.YearFraction(dTs, d1);
            double t_d2 = dayCount.YearFraction(dTs, d2);

            // Time between credit cash flow accrual roll date and start of accrual contract
            double t_s = dayCount.YearFraction(dTs, dTs);

            double C = 0;
            double dt = t_d2 - t_d1;
            // Limit form for a near-zero combined rate, avoiding division by a.
            if (Math.Abs(a) < 1e-6)
                C = dt * (0.5 * (t_d2 + t_d1) - t_s + etaStart);
            else
            {
                double An = Math.Exp(-a * dt);
                double C1 = -(An * t_d2 - t_d1) / a;
                double C2 = (1 - An) / a;
                double C3 = (1 / a - t_s + etaStart) * C2;
                C = C1 + C3;
            }

            return C;
        }
        #endregion ************************* Methods *************************************
    }
}
