/*
 * Zero coupon bond yield quote adding day count, compounding and frequency settings.
 */
namespace TalriTia.Market.Quotes {
    public class ZeroCouponBondYield : ZeroCouponBondPrice {
        public ZeroCouponBondYield() { }

        public DayCounter DayCount { get; set; }
        public string Compounding { get; set; }
        public string Frequency { get; set; }
    }
}
