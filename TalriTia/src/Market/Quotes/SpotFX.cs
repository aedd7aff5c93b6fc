namespace TalriTia.Market.Quotes {
    /// <summary>
    /// FX spot quote. The stored value converts one unit of BaseCurrency into Currency. The
    /// settlement date comes from SettlementTime, BSD and the joint calendar.
    /// </summary>
    public class SpotFX : Quote {
        Calendar calendar;
        public SpotFX() { }

        public string BaseCurrency { get; set; }
        public Period SettlementTime { get; set; }
        public BusinessDayConvention BSD { get; set; }
        public Calendars Calendars { get; set; }

        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            calendar = new Calendar(Calendars.ToList());
        }

        public override void SetMarketData(Date d, DataBase db) {
            // The value is reloaded only when the date changes, so repeated calls on the same date
            // reuse the cached value.
            if (d != dateSet) {
                // Different definition for the input quote: 
                // <CurrencyPair>SPOT is the conversion of BaseCurrency in the other currency. 
                // If no entry exists under the quote ID, the inverse of the opposite pair is used.
                double q;
                if (db.EntryExists(ID, ObjectCategory.MarketData)) {
                    q = db.GetQuote(ID, d);
                } else {
                    // Example: if the opposite pair is stored as 1.25, this pair becomes 0.8. A
                    // stored zero would give infinity.
                    q = 1.0 / db.GetQuote(Currency + BaseCurrency + "SPOT", d);
                }
                InitializeFromDbValue(q);
                // The date is cloned so that later changes to the caller's Date object do not
                // alter the cache key.
                dateSet = d.Clone();
            }
        }
        //****************************************************************************************//
        // Forward value of FX rate, with Forward = FXZero(originDate, baseCurve, currencyCurve) * baseCurve->P(expiryDate) / currencyCurve->P(expiryDate);
        //****************************************************************************************//
        public double Forward(Date mktDate, Date expiry, YieldCurve baseCurve, YieldCurve currencyCurve) {
            return FXZero(mktDate, baseCurve, currencyCurve) * baseCurve.P(expiry) / currencyCurve.P(expiry);
        }
        public double FXZero(Date mktDate, YieldCurve baseCurve, YieldCurve currencyCurve) {
            // The spot value is discounted back from the settlement date to the market date. With
            // both discount factors equal to 1, the spot is returned unchanged.
            double q = GetCurrentValue();
            Date settlementDate = SettlementDate(mktDate);
            return q / baseCurve.P(settlementDate) * currencyCurve.P(settlementDate);
        }
        public Date SettlementDate(Date mktDate) {
            return calendar.Advance(mktDate, SettlementTime, BSD, false);
        }
        public Calendar GetCalendar() {
            return calendar;
        }
    }
}
