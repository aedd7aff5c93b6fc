/*
 * Base market quote holding an initial value stamped at initialization, a current value used in
 * pricing, and the date its data was last loaded. SetMarketData reads the database only when the
 * date differs, converting the raw value to native units; Update moves the current value away from
 * the initial one and Revert restores it.
 */
using System;

namespace TalriTia.Market.Quotes {
    public class Quote : ObjectType {
        public Quote() { }

        public string Currency { get; set; }

        double initialValue; // value stamped at initialization
        double currentValue; // current value used in pricing
        protected Date dateSet;

        public override void Set(DataBase db, bool unique) {
            // Date(0) marks that no data is loaded, so the next SetMarketData for any other date
            // reads the database.
            dateSet = new Date(0);
            Initialize(0.0);
        }

        public void ResetCacheDate() {
            dateSet = new Date(0);
            currentValue = -3.1415926353215125;
        }

        public void Initialize(double q) { initialValue = q; currentValue = q; }
        public void InitializeFromDbValue(double dbQuote) { Initialize(QuoteConverter.Convert(Type, dbQuote, true)); }
        public void UpdateFromDbValue(double dbQuote) { Update(QuoteConverter.Convert(Type, dbQuote, true)); }
        public void Update(double q) { currentValue = q; }
        public bool HasChanged(double q) { return (!currentValue.EqualTo(q, 1e-8)); }
        public void Revert() { currentValue = initialValue; }
        public double GetInitialValue() { return initialValue; }
        public double GetCurrentValue() { return currentValue; }
        public virtual void SetMarketData(Date d, DataBase db) {
            if (d != dateSet) {
                InitializeFromDbValue(db.GetQuote(ID, d));
                dateSet = d.Clone();
            }
        }

        public virtual double GetMarketValue(Date d, DataBase db) {
            return db.GetQuote(ID, d);
        }
    }
}
