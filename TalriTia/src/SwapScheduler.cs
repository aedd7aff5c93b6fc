/*
 * Two-leg swap scheduler whose standard leg generators are loaded by id in Set. It computes the
 * pieces a par rate needs: a leg's annuity as discounted accrual fractions, and floating PV as
 * projected index forwards times accrual, discounted at pay dates. Schedule dispatches to leg 1 or
 * 2. Maturity, BSD, Calendar, EffShift and PayDelay require both legs to agree and throw
 * otherwise. Set must run before any other call.
 */
using System;
using System.Collections.Generic;

namespace TalriTia
{
    using Market;

    public class SwapScheduler : Scheduler
    {
        //  Attributes
        //      Core attributes
        private StandardLegScheduler leg1Generator;
        private StandardLegScheduler leg2Generator;
        //  Core methods
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // Each id must name a StandardLegScheduler, or the cast fails.
            leg1Generator = (StandardLegScheduler)SchedulerFactory.Get(Leg1GeneratorID, db, unique);
            leg2Generator = (StandardLegScheduler)SchedulerFactory.Get(Leg2GeneratorID, db, unique);
        }

        protected double Annuity(
            LegScheduler legGen,
            Date tradeDate,
            Date maturity,
            YieldCurve discCurve)
        {
            return Annuity(legGen.Schedule(tradeDate, maturity), discCurve);
        }

        protected double Annuity
           (LegScheduler legGen,
           Date tradeDate,
           Period term,
           YieldCurve discCurve)
        {
            return Annuity(legGen.Schedule(tradeDate, term), discCurve);
        }

        /// <summary>
        /// Sum over periods of discount factor at pay times accrual, e.g. 0.98 x 0.5 + 0.95 x 0.5 =
        /// 0.965.
        /// </summary>
        private double Annuity(LegSchedule schedule, YieldCurve discCurve)
        {
            double annuity = 0;
            for (int i = 0; i < schedule.Pay.Length; i++)
            {
                annuity += discCurve.P(schedule.Pay[i]) * schedule.Accrual[i];
            }
            return annuity;
        }

        protected double PVFloat(
            LegScheduler legGen,
            IndexScheduler idxGen,
            Period idxTenor,
            Date tradeDate,
            Date maturity,
            YieldCurve discCurve,
            YieldCurve projCurve)
        {
            return PVFloat(legGen.Schedule(tradeDate, maturity), idxGen, idxTenor, discCurve, projCurve);
        }

        protected double PVFloat(
            LegScheduler legGen,
            IndexScheduler idxGen,
            Period idxTenor,
            Date tradeDate,
            Period term,
            YieldCurve discCurve,
            YieldCurve projCurve)
        {
            return PVFloat(legGen.Schedule(tradeDate, term), idxGen, idxTenor, discCurve, projCurve);
        }

        /// <summary>
        /// Index periods come from the leg's fixing dates, one per leg period. Each forward is
        /// (P(start)/P(end) - 1) over the index accrual on the projection curve, e.g. 0.99/0.975
        /// over 0.25 gives about 0.0615; it is then weighted by the leg accrual and the discount
        /// factor at pay.
        /// </summary>
        private double PVFloat(
            LegSchedule schedule,
            IndexScheduler idxGen,
            Period idxTenor,
            YieldCurve discCurve,
            YieldCurve projCurve)
        {
            IndexSchedule idxSchedule = idxGen.Schedule(schedule.Fixing, idxTenor);

            double pvFloat = 0.0;
            for (int i = 0; i < schedule.Pay.Length; i++)
            {
                double pStart = projCurve.P(idxSchedule.AccrualStart[i]);
                double pEnd = projCurve.P(idxSchedule.AccrualEnd[i]);
                double indexFixingAdj = (pStart / pEnd - 1.0) / idxSchedule.Accrual[i];

                pvFloat +=
                    discCurve.P(schedule.Pay[i])
                   * indexFixingAdj
                   * schedule.Accrual[i];
            }

            return pvFloat;
        }

        protected void Schedule
           (int leg,
           Date tradeDate,
           Period term,
           out Date[] start,
           out Date[] end,
           out Date[] pay,
           out double[] acc)
        {
            // The outputs are the schedule's own arrays, handed out as they are.
            LegSchedule legSchedule = Schedule(leg, tradeDate, term);
            start = legSchedule.AccrualStart;
            end = legSchedule.AccrualEnd;
            pay = legSchedule.Pay;
            acc = legSchedule.Accrual;
        }
        public LegSchedule Schedule(int leg, Date tradeDate, Period term)
        {
            return Schedule(leg, tradeDate, Maturity(tradeDate, term));
        }
        public LegSchedule Schedule(int leg, Date tradeDate, Date mtyDate)
        {
            if (leg == 1)
            {
                return Leg1Generator().Schedule(tradeDate, mtyDate);
            }
            else if (leg == 2)
            {
                return Leg2Generator().Schedule(tradeDate, mtyDate);
            }
            else
            {
                throw new Exception("Invalid leg number in swap schedule generator");
            }
        }
        /// <summary>
        /// Each leg turns the term into a maturity; they must match, and the shared date then
        /// drives both leg schedules.
        /// </summary>
        public Date Maturity(Date tradeDate, Period term)
        {
            Date maturity1 = Leg1Generator().Maturity(tradeDate, term);

            if (maturity1 != Leg2Generator().Maturity(tradeDate, term))
            {
                throw new Exception("Different maturities on swap legs");
            }

            return maturity1;
        }
        public BusinessDayConvention BSD()
        {
            BusinessDayConvention bsd1 = Leg1Generator().BSD;
            BusinessDayConvention bsd2 = Leg2Generator().BSD;

            if (bsd1.Type() != bsd2.Type())
            {
                throw new Exception("Different business day conventions on swap legs");
            }

            return bsd1;
        }
        /// <summary>
        /// The calendar lists must hold the same names in the same order; the same names in another
        /// order still throw.
        /// </summary>
        public Calendar Calendar()
        {
            List<string> cdrs1 = Leg1Generator().Calendars.ToList();
            List<string> cdrs2 = Leg2Generator().Calendars.ToList();

            int n = cdrs1.Count;

            bool equalCdrs = cdrs2.Count == n;

            for (int i = 0; i < n && equalCdrs; i++)
            {
                equalCdrs = cdrs1[i] == cdrs2[i];
            }

            if (!equalCdrs)
            {
                throw new Exception("Different calendars on swap legs");
            }

            return new Calendar(cdrs1);
        }
        /// <summary>
        /// EffShift and PayDelay follow the same rule: leg 1's value is returned only if leg 2's
        /// equals it under !=.
        /// </summary>
        public Period EffShift()
        {
            Period shift1 = Leg1Generator().EffShift;

            if (shift1 != Leg2Generator().EffShift)
            {
                throw new Exception("Different effective shifts on swap legs");
            }

            return shift1;
        }
        public Period PayDelay()
        {
            Period shift1 = Leg1Generator().PayDelay;

            if (shift1 != Leg2Generator().PayDelay)
            {
                throw new Exception("Different payment delays on swap legs");
            }

            return shift1;
        }
        public StandardLegScheduler Leg1Generator()
        {
            return leg1Generator;
        }
        public StandardLegScheduler Leg2Generator()
        {
            return leg2Generator;
        }
        //  Variables
        public string Leg1GeneratorID { get; set; }
        public string Leg2GeneratorID { get; set; }
    }
}
