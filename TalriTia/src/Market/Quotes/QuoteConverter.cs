using System;
namespace TalriTia.Market.Quotes {
    /// <summary>
    /// Converts between stored database units and the native units used in pricing.
    /// </summary>
    public class QuoteConverter {
        // Convert input and output of native quotes
        // The native format is the normalization used in the maths library. Rates are stored in % (1e2) and spreads in BP (1e4). Therefore, inputs / mult and outputs * mult
        public static double Convert(string type, double quote, bool dbToNative) {  // db to Native for input from database, native to db for output
            // dbToNative = true:  inputs, quote / mult
            // dbToNative = false: outputs, quote * mult
            double mult;
            // The type string must match the quote Type exactly. Any unlisted type, such as
            // SpotFX, uses a multiplier of 1 and passes through unchanged.
            switch (type) {
                // these quotes are input in % in the database (and displayed in %), but converted (for input) in units of 1=1 by the quote input routine
                case "CashRate":
                case "ZeroRate":
                case "FRA":
                case "Futures":
                case "SwapRate":
                case "SwapRateSpread":              // pricer calculates in units of 1
                case "CrossCurrencySwapRate":
                case "CouponBondPrice":
                case "ZeroCouponBondPrice":
                case "ZeroCouponBondYield":
                case "CMSSpread":
                case "Swaption":                    // media consensus swaption volatility
                case "Option":                      // quote converted directly to units=1 for volatilities
                case "FXOption":                    // quote converted directly to units=1 for volatilities
                case "Upfront":                     // market quotes are normally converted from % to units of 1=1
                    // Example: a stored 2.5 becomes 0.025 when read, and 0.025 becomes 2.5 when
                    // written.
                    mult = 100;
                    break;
                // these quotes are input in BP in the database (and displayed in BP), and converted (for input) in units of 1=1 by the quote input routine
                case "TenorBasis":
                case "CrossCurrencyBasis":
                case "CreditSpread":                // market quotes are normally converted from BP to units of 1=1
                    // Example: a stored 15 becomes 0.0015 when read.
                    mult = 10000;
                    break;
                default:
                    mult = 1;
                    break;
            }
            return dbToNative ? quote / mult : quote * mult;
        }
    }
}
