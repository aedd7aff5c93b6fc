/*
 * Factory for quotes: Get returns the registered instance for an ID when unique is set, or builds
 * a fresh one otherwise. Set reads the stored type name, loads the matching concrete class from
 * the database and calls its Set so schedulers and sub-quotes resolve. Create writes a new quote
 * under its concrete type, and ResetAll clears the cached market date of stored quotes.
 */
using System;
namespace TalriTia.Market.Quotes {
    public class QuoteFactory : ObjectFactory<Quote> {
        /// <summary>
        /// Used only in the error messages for unknown types.
        /// </summary>
        static string objectCategory = "quote";
        /// <summary>
        /// Category passed to every database lookup and create call in Create and Set.
        /// </summary>
        static ObjectCategory category = ObjectCategory.Quotes;
        /// <summary>
        /// Each stored quote gets its cache date reset, so its next SetMarketData on any date other
        /// than Date(0) reloads from the database.
        /// </summary>
        public static void ResetAll() { foreach (var pair in dic) pair.Value.ResetCacheDate(); }
        public static Quote Get(string id, DataBase db, bool unique = true) {
            Quote q = null;
            // With unique set, an ID already registered is returned without calling Set again, and
            // a missing one is built and then registered; without unique, every call builds a
            // fresh unregistered quote and passes the flag down, so its schedulers and sub-quotes
            // are fetched the same way.
            if (unique == true) {
                //unique
                //initialized
                if (!Get(id, out q)) {
                    // Set finishes before Add, so a quote whose Set throws is not registered.
                    q = Set(id, db, unique);
                    Add(id, q);
                }
            } else {
                //non-unique
                //non initialized
                q = Set(id, db, unique);
            }
            return q;
        }

        // Create a new quote
        public static void Create(Quote obj, DataBase db) {
            string type = obj.Type;
            // Dispatch is on the quote's Type string, and each cast must match it; a Type naming
            // one class on an object of another throws InvalidCastException.
            switch (type) {
                case "CashRate": db.Create<CashRate>((CashRate)obj, category); break;
                case "ZeroRate": db.Create<ZeroRate>((ZeroRate)obj, category); break;
                case "FRA": db.Create<FRA>((FRA)obj, category); break;
                case "Futures": db.Create<Futures>((Futures)obj, category); break;
                case "SwapRate": db.Create<SwapRate>((SwapRate)obj, category); break;
                case "SwapRateSpread": db.Create<SwapRateSpread>((SwapRateSpread)obj, category); break;
                case "TenorBasis": db.Create<TenorBasis>((TenorBasis)obj, category); break;
                case "CrossCurrencyBasis": db.Create<CrossCurrencyBasis>((CrossCurrencyBasis)obj, category); break;
                case "CrossCurrencySwapRate": db.Create<CrossCurrencySwapRate>((CrossCurrencySwapRate)obj, category); break;
                case "CouponBondPrice": db.Create<CouponBondPrice>((CouponBondPrice)obj, category); break;
                case "ZeroCouponBondPrice": db.Create<ZeroCouponBondPrice>((ZeroCouponBondPrice)obj, category); break;
                case "ZeroCouponBondYield": db.Create<ZeroCouponBondYield>((ZeroCouponBondYield)obj, category); break;
                case "SpotFX": db.Create<SpotFX>((SpotFX)obj, category); break;
                case "ForwardFX": db.Create<ForwardFX>((ForwardFX)obj, category); break;
                case "SpotEquity": db.Create<SpotEquity>((SpotEquity)obj, category); break;
                case "SpreadIndex": db.Create<SpreadIndex>((SpreadIndex)obj, category); break;
                case "CMSSpread": db.Create<CMSSpread>((CMSSpread)obj, category); break;
                case "Swaption": db.Create<Swaption>((Swaption)obj, category); break;
                case "Option": db.Create<Option>((Option)obj, category); break;
                case "Upfront": db.Create<Upfront>((Upfront)obj, category); break;
                case "CreditSpread": db.Create<CreditSpread>((CreditSpread)obj, category); break;
                // The type name ConvertibleFixBond maps to the ConvertibleFixBondQuote class,
                // unlike the other cases where name and class match.
                case "ConvertibleFixBond": db.Create<ConvertibleFixBondQuote>((ConvertibleFixBondQuote)obj, category); break;
                // Unknown or null types throw, with the category name in the message.
                default: throw new Exception("Invalid " + objectCategory + " type: " + type + "\n");
            }
        }

        static Quote Set(string id, DataBase db, bool unique = true) {
            Quote q = null;
            // The concrete class comes from the type name stored in the database for this id, not
            // from the caller.
            string type = db.ObjectType(id, category);
            switch (type) {
                case "CashRate": q = db.Get<CashRate>(id, category); break;
                case "ZeroRate": q = db.Get<ZeroRate>(id, category); break;
                case "FRA": q = db.Get<FRA>(id, category); break;
                case "Futures": q = db.Get<Futures>(id, category); break;
                case "SwapRate": q = db.Get<SwapRate>(id, category); break;
                case "SwapRateSpread": q = db.Get<SwapRateSpread>(id, category); break;
                case "TenorBasis": q = db.Get<TenorBasis>(id, category); break;
                case "CrossCurrencyBasis": q = db.Get<CrossCurrencyBasis>(id, category); break;
                case "CrossCurrencySwapRate": q = db.Get<CrossCurrencySwapRate>(id, category); break;
                case "CouponBondPrice": q = db.Get<CouponBondPrice>(id, category); break;
                case "ZeroCouponBondPrice": q = db.Get<ZeroCouponBondPrice>(id, category); break;
                case "ZeroCouponBondYield": q = db.Get<ZeroCouponBondYield>(id, category); break;
                case "SpotFX": q = db.Get<SpotFX>(id, category); break;
                case "ForwardFX": q = db.Get<ForwardFX>(id, category); break;
                case "SpotEquity": q = db.Get<SpotEquity>(id, category); break;
                case "SpreadIndex": q = db.Get<SpreadIndex>(id, category); break;
                case "CMSSpread": q = db.Get<CMSSpread>(id, category); break;
                case "Swaption": q = db.Get<Swaption>(id, category); break;
                case "Option": q = db.Get<Option>(id, category); break;
                case "Upfront": q = db.Get<Upfront>(id, category); break;
                case "CreditSpread": q = db.Get<CreditSpread>(id, category); break;
                case "ConvertibleFixBond": q = db.Get<ConvertibleFixBondQuote>(id, category); break;
                default: throw new Exception("Invalid " + objectCategory + " type: " + type + "\n");
            }
            // Each freshly loaded quote runs Set before it is returned, resolving schedulers,
            // calendars and sub-quotes through the factories.
            q.Set(db, unique);
            return q;
        }

        public static SpotFX GetFXQuote(string baseCcy, string unitCcy, DataBase db, bool unique = true) {
            string id = db.GetFXID(baseCcy, unitCcy);
            SpotFX quote = null;
            // When the database gives the ID UNITSPOT, no quote is fetched and null is returned,
            // so callers must handle null.
            if (id != "UNITSPOT") {
                try {
                    quote = (SpotFX)Get(id, db, unique);
                } catch {
                    // Any failure of the first attempt, including a failed cast to SpotFX, retries
                    // with the pair swapped: EURUSDSPOT becomes USDEURSPOT, which assumes the ID
                    // starts with two three-letter codes.
                    quote = (SpotFX)Get(id.Substring(3, 3) + id.Substring(0, 3) + "SPOT", db, unique);
                }
            }
            return quote;
        }
    }
}
