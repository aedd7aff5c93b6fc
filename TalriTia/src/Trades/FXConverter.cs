/*
 * Converts amounts between two currencies through an optional spot FX index.
 * SetConversionDirection decides once whether the index quote is used as is, inverted, or not at
 * all, and Forward, Spot and the curve accessors follow that choice. Without an index every
 * conversion factor is 1. Market data and calibration calls are passed on to the index when it
 * exists.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Trades
{
    public class FXConverter
    {
        public FXConverter(SpotFXIndex fxIndex_)
        {
            fxIndex = fxIndex_;

            // Without an index both currency names are empty strings, but SetConversionDirection
            // then skips the currency check.
            if (fxIndex != null)
            {
                fxQuote = fxIndex.Quote();

                indexBaseCurrency = fxQuote.BaseCurrency;
                indexCurrency = fxQuote.Currency;
            }
            else
            {
                fxQuote = null;
                indexBaseCurrency = indexCurrency = "";
            }
        }

        public void SetConversionDirection(string fromCcy, string toCcy)
        {
            // Until this runs, direction keeps its default value SameCurrency, so Forward and Spot
            // return 1.0.
            direction = (fxIndex == null) ? FXDirection.SameCurrency : MultiplicationDirection(fromCcy, toCcy);
        }

        public void SetMarketData(Date date, DataBase db)
        {
            if (fxIndex != null)
            {
                fxIndex.SetMarketData(date, db);
            }
        }

        public void Calibrate(Date date)
        {
            if (fxIndex != null)
            {
                fxIndex.Calibrate(date);
            }
        }

        public double Forward(Date date, bool shiftToSettlement = false)
        {
            // Example: an index forward of 1.25 gives 1.25 for Direct and 1 / 1.25 = 0.8 for
            // Inverse.
            if (direction == FXDirection.SameCurrency || fxIndex == null)
            {
                return 1.0;
            }
            else if (direction == FXDirection.Direct)
            {
                return fxIndex.Forward(date, shiftToSettlement);
            }
            else
            {
                return 1.0 / fxIndex.Forward(date, shiftToSettlement);
            }
        }

        public double Spot(Date date, DataBase db)
        {
            if (direction == FXDirection.SameCurrency || fxIndex == null)
            {
                return 1.0;
            }

            // The quote is refreshed from the database on every call before its value is read.
            fxQuote.SetMarketData(date, db);
            double spot = fxQuote.GetCurrentValue();

            if (direction == FXDirection.Direct)
            {
                return spot;
            }

            return 1.0 / spot;
        }

        private FXDirection MultiplicationDirection(string fromCcy, string toCcy)
        {
            // Both currencies must be among the index's two currencies, or it throws. Converting
            // from the base currency multiplies by the quote; converting from the quote currency
            // divides by it.
            if ((fromCcy != indexCurrency && fromCcy != indexBaseCurrency)
                || (toCcy != indexCurrency && toCcy != indexBaseCurrency))
            {
                throw new System.Exception("Inconsistent currencies for FX conversion");
            }
            else if (fromCcy == toCcy)
            {
                return FXDirection.SameCurrency;
            }
            else if (fromCcy == indexBaseCurrency)
            {
                return FXDirection.Direct;
            }
            else
            {
                return FXDirection.Inverse;
            }
        }

        /// <summary>
        /// Gives the curve of the currency converted from: the index's base-currency curve when
        /// Direct, and its currency curve when Inverse. It throws when no conversion applies.
        /// </summary>
        public YieldCurve BaseCurve()
        {
            if (direction == FXDirection.SameCurrency)
            {
                throw new System.Exception("Requested currency curve in single currency");
            }
            else if (direction == FXDirection.Direct)
            {
                return fxIndex.BaseCurrencyCurve();
            }
            else
            {
                return fxIndex.CurrencyCurve();
            }
        }

        /// <summary>
        /// Mirrors BaseCurve and gives the curve of the target currency.
        /// </summary>
        public YieldCurve CurrencyCurve()
        {
            if (direction == FXDirection.SameCurrency)
            {
                throw new System.Exception("Requested currency curve in single currency");
            }
            else if (direction == FXDirection.Direct)
            {
                return fxIndex.CurrencyCurve();
            }
            else
            {
                return fxIndex.BaseCurrencyCurve();
            }
        }

        public SpotFXIndex Index()
        {
            return fxIndex;
        }

        enum FXDirection
        {
            SameCurrency,
            Direct,
            Inverse
        }

        private SpotFXIndex fxIndex;
        private SpotFX fxQuote;

        private string indexBaseCurrency;
        private string indexCurrency;

        private FXDirection direction;
    }
}
