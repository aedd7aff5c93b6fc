/*
 * Coupon bond price quote that requires a leg scheduler and builds its coupon schedule from
 * TradeDate to Maturity on first request.
 */
using System;
namespace TalriTia.Market.Quotes {
    public class CouponBondPrice : BondQuote {
        LegScheduler scheduler;
        LegSchedule schedule;
        bool scheduleGenerated;
        public CouponBondPrice() { }
        public string SchedulerID { get; set; }
        public Date TradeDate { get; set; }  // Start of accrual for first period
        public double Coupon { get; set; }
        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);

            Scheduler sched = SchedulerFactory.Get(SchedulerID, db, unique);
            // Any other scheduler type is rejected here, so the cast below cannot fail.
            if (sched is LegScheduler) {
                scheduler = (LegScheduler)sched;
            } else {
                throw new Exception("Wrong scheduler type in cash-flow leg: " + sched.Type);
            }
        }
        public LegSchedule Schedule() {
            // The schedule is generated once and cached; later changes to TradeDate or Maturity
            // are not reflected.
            if (!scheduleGenerated) {
                schedule = scheduler.Schedule(TradeDate, Maturity);
                scheduleGenerated = true;
            }
            return schedule;
        }
        public DayCounter DayCounter() { return scheduler.DayCount; }
    }
}
