/*
 * Zero coupon bond price quote adding settlement shift, business day convention and calendars; Set
 * combines the calendars into one calendar.
 */
namespace TalriTia.Market.Quotes {
    public class ZeroCouponBondPrice : BondQuote {
        Calendar calendar;
        public ZeroCouponBondPrice() { }

        public Period SettShift { get; set; }
        public BusinessDayConvention BSD { get; set; }
        public Calendars Calendars { get; set; }

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            calendar = new Calendar(Calendars.ToList());
        }
        public Calendar Calendar() { return calendar; }
    }
}
