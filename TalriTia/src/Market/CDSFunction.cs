/*
 * Turns one credit quote into a one-variable function for calibrating the credit curve pillar at
 * that quote's maturity. The constructor builds a unit-notional CDS with an IMM schedule and a
 * receive-side leg whose coupon comes from the quote, then attaches it to the given discount and
 * credit curves. Value writes a trial value into that pillar and returns the trade's calibration
 * value. GetQuotePV gives the target that value is compared with. The pillar arrays are read once
 * and changed in place on every call.
 */
using System;

using TalriTia.Market.Quotes;
using TalriTia.Maths.Functions;
using TalriTia.Trades;

namespace TalriTia.Market {
    public class CDSFunction : Function {

        /// <summary>
        /// Position of the quote maturity within the credit curve pillar dates; the only df entry
        /// that Value overwrites.
        /// </summary>
        private int idxQuote;
        private Date pricingDate, settlDate, quoteMat;
        private double quotePV;
        private CDS cdsTrade;
        private IMMLegScheduler schedulerIMM;
        /// <summary>
        /// Pillar values read once from the credit curve and kept between calls, so each Value call
        /// changes one pillar and every other pillar keeps its last value.
        /// </summary>
        private double[] df;
        private Date[] dt;
        /// <summary>
        /// We assume the scheduler to be IMM if we are calibrating. This might be a bit confusing, as it requires 
        /// other scheduler types to be specific througth a new Trade.
        /// 
        /// In the header of each calibration quote there is a zero point. if this pillar is not contained in the curve
        /// pillars, then an exception is thrown.
        /// </summary>
        public CDSFunction(CreditQuote q, double quoteValue, Date curveDate, YieldCurve discCurve, CreditCurve credCurve) {

            pricingDate = curveDate;
            quoteMat = q.Maturity(pricingDate);

            credCurve.Pillars(out dt, out df);

            // The quote maturity must match a pillar date exactly; otherwise no pillar belongs to
            // this quote and construction fails.
            if (!dt.Contains(quoteMat, out idxQuote)) {
                throw new Exception("Quote maturity is not contained in curve pillars. We should not get this error.");
            }

            cdsTrade = new CDS();
            cdsTrade.Currency = q.Currency;
            cdsTrade.Notional = 1.0;
            cdsTrade.RecoveryRate = q.RecoveryRate;
            schedulerIMM = q.Scheduler();
            var pp = schedulerIMM.EffShift;
            // Settlement is the curve date advanced by the scheduler's EffShift.
            settlDate = schedulerIMM.Advance(curveDate, pp);
            CDSLeg leg = ScheduleFromQuote(q, quoteValue, curveDate);
            // The leg gets its converter, its fixings and its cash flow times against the pricing
            // and settlement dates before it is attached to the trade.
            leg.SetForCalibration(new FXConverter(null));
            leg.SetFixings(curveDate, null);
            leg.TimeCashFlows(pricingDate, settlDate);
            cdsTrade.SetForCalibration(discCurve, credCurve, leg);
            cdsTrade.SetCalculateAll(true);
            cdsTrade.CalculateAccrued(pricingDate);
            // For upfront quotes the target is the negated quoted value; for every other type it
            // is zero.
            quotePV = q.Type == "Upfront" ? -1.0 * quoteValue : 0.0;
        }

        private CDSLeg ScheduleFromQuote(CreditQuote quote, double quoteValue, Date curveDate) {
            Date mat = quote.Maturity(curveDate);

            LegSchedule legSchedule = schedulerIMM.Schedule(curveDate, mat);
            int nCF = legSchedule.Pay.Length;
            CDSLeg leg = new CDSLeg();
            leg.SetScheduler(schedulerIMM);
            leg.Side = "Receive";
            FixCashFlow[] cfs = new FixCashFlow[nCF];
            double coupon;
            for (int i = 0; i < nCF; i++) {
                FixCashFlow cf = new FixCashFlow();
                cf.Fixing = legSchedule.Fixing[i];
                cf.AccStart = legSchedule.AccrualStart[i];
                cf.AccEnd = legSchedule.AccrualEnd[i];
                cf.Acc = legSchedule.Accrual[i];
                cf.Pay = legSchedule.Pay[i];
                cf.Type = "Index";
                cf.Notional = 1.0;
                // Upfront quotes take their fixed CreditSpread as the coupon; other quotes scale
                // quoteValue by 10000, so 0.0125 becomes 125.
                coupon = quote.Type == "Upfront" ? (quote as Upfront).CreditSpread  : quoteValue * 10000.0;
                cf.Coupon = coupon;
                cfs[i] = cf;
            }
            leg.SetCashFlows(cfs);
            leg.CashFlowList = cfs;
            return leg;
        }

        public double GetQuotePV() {
            return quotePV;
        }

        public override double Value(double x) {
            CreditCurve cc = cdsTrade.CreditCurve() as CreditCurve;
            PillarZeroCurve pc = cc.ZeroCurve();
            // Overwrites only the quote's pillar. The arrays go into the zero curve, the zero
            // curve into the credit curve and the credit curve into the trade before repricing.
            df[idxQuote] = x;
            pc.SetPillars(dt, df);
            cc.SetZeroCurve(pc);
            cdsTrade.SetCreditCurve(cc);
            return cdsTrade.CalculateForCalibration(pricingDate, settlDate);
        }
    }
}
