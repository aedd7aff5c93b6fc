/*
 * Base for calibrated yield curves: Set turns the configured market-rate list into quotes and
 * per-quote shifts, and SetMarketData loads each quote for a date. A subclass's Calibrate rebuilds
 * the pillar zero curve that P reads. Change tracking rests on previousQuote, which holds the
 * quote values used at the last calibration, and on calibrationIdx, which counts calibrations so
 * callers can tell when the curve was rebuilt. The expected order is Set, SetMarketData,
 * Calibrate, then P, which throws until a zero curve exists. ZeroCurveReport separately reads each
 * included rate's configuration and market value into report records.
 */
using System;
using System.Collections.Generic;
using Quotes = TalriTia.Market.Quotes;

namespace TalriTia.Market
{
    public abstract class YieldCurve : ObjectType
    {
        public string Currency {get; set;}
        public string InterpolationType {get; set;}
        public MarketRate[] MarketRateList {get; set;}

        protected PillarZeroCurve zeroCurve;
        /// <summary>
        /// -1 until the first calibration; each rebuild increments it.
        /// </summary>
        protected int calibrationIdx;
        protected int numberQuotes;
        protected double[] previousQuote;
        protected Quotes.InterestRateQuote[] quoteList;
        protected Date[] pillarDates;
        /// <summary>
        /// Per-quote shifts as decimals, aligned with quoteList.
        /// </summary>
        protected double[] shift;
        protected double[] pillarDiscounts;
        protected bool firstIndexFixed;

        // public methods
        public abstract void Calibrate(Date curveDate);

        /// <summary>
        /// ResetCalibration runs last because it sizes previousQuote from numberQuotes.
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            SetQuoteList(db, unique);
            numberQuotes = quoteList.Length;
            firstIndexFixed = false;
            ResetCalibration();
        }

        public virtual void SetQuoteList(DataBase db, bool unique)
        {
            List<Quotes.InterestRateQuote> newQuoteList = new List<Quotes.InterestRateQuote>();
            List<double> shiftList = new List<double>();
            for (int i = 0; i < MarketRateList.Length; i++)
            {
                // Excluded rates are skipped, so quoteList and shift line up with each other but
                // not with MarketRateList indices.
                if (MarketRateList[i].Include)
                {
                    newQuoteList.Add(Quotes.QuoteFactory.Get(MarketRateList[i].ID, db, unique) as Quotes.InterestRateQuote);
                    // A configured shift of 5 becomes 0.0005.
                    shiftList.Add(MarketRateList[i].Shift / 10000.0);   //shifts are given in bps in the configuration
                }
            }
            quoteList = newQuoteList.ToArray();
            shift = shiftList.ToArray();
        }

        /// <summary>
        /// After a reset, previousQuote holds a fixed placeholder for every quote and
        /// calibrationIdx is -1, so the first calibration afterwards makes it 0.
        /// </summary>
        public virtual void ResetCalibration()
        {
            previousQuote = new double[numberQuotes].Set(-3.1415926535);
            calibrationIdx = -1;
        }

        public virtual double P(Date d)
        {
            if(zeroCurve == null)
            {
                throw new System.Exception("Zero-curve not set for curve ID: " + ID + "\n");
            }
            return zeroCurve.P(d);

        }

        // protected methods
        protected virtual bool NeedsCalibration(Date date)
        {
            // True as soon as any quote reports a change against its value from the last
            // calibration.
            bool changed = false;
            for (int i = 0; i < numberQuotes; i++)
            {
                if (!changed && quoteList[i].HasChanged(previousQuote[i]))
                {
                    changed = true;
                    break;
                }
            }
            return changed;
        }

        /// <summary>
        /// A caller stores the index seen at its last use; for example, a stored 2 while the curve
        /// is at 3 gives true.
        /// </summary>
        public bool IsRecalibrated(int idx)
        {
            return idx != calibrationIdx;
        }

        public int CalibrationIdx()
        {
            return calibrationIdx;
        }

        public void Pillars(out Date[] d, out double[] p)
        {
            d = pillarDates.Copy();
            p = pillarDiscounts.Copy();
        }
        private void UpdateQuotes()
        {
            for (int i = 0; i < numberQuotes; i++)
            {
                previousQuote[i] = quoteList[i].GetCurrentValue();
            }
        }

        /// <summary>
        /// Call before Calibrate, which reads the quotes' current values.
        /// </summary>
        public virtual void SetMarketData(Date date, DataBase db)
        {
            for (int i = 0; i < numberQuotes; i++)
            {
                quoteList[i].SetMarketData(date, db);
            }
        }

        public Quotes.InterestRateQuote[] GetQuotes()
        {
            return quoteList;
        }

        public PillarZeroCurve ZeroCurve()
        {
            return zeroCurve;
        }

        /// <summary>
        /// Passes the spread to the zero curve; ResetZeroRates restores the unbumped grid.
        /// </summary>
        public void BumpZeroRates(double spread)
        {
            zeroCurve.BumpZeroRates(spread);
        }

        public void ResetZeroRates()
        {
            zeroCurve.ResetZeroRates();
        }

        /// <summary>
        /// Builds one record per included rate, filling Type and Term from configDb and QuoteValue
        /// from marketDb. Failures are written into the record instead of being thrown.
        /// </summary>
        public ZeroCurveReport[] ZeroCurveReport(Date date, DataBase configDb, DataBase marketDb)
        {
            List<ZeroCurveReport> report = new List<ZeroCurveReport>();
            int n = MarketRateList.Length;
            for(int i = 0; i < n; i++)
            {
                if (MarketRateList[i].Include)
                {
                    ZeroCurveReport record = new ZeroCurveReport();
                    string rate = MarketRateList[i].ID;
                    record.ID = rate;
                    // Shift stays in the configured bps here, unlike the decimal shifts used in
                    // calibration.
                    record.Shift = MarketRateList[i].Shift;
                    Quotes.InterestRateQuote quote = null;
                    //configuration
                    try
                    {
                        quote = Quotes.QuoteFactory.Get(rate, configDb, true) as Quotes.InterestRateQuote;
                        record.Type = quote.Type;
                        // For ZeroRate quotes, Expiry is passed through the Date constructor and
                        // printed; other types use the Expiry string unchanged.
                        record.Term = quote.Type == "ZeroRate" ? new Date(quote.Expiry()).ToString() : quote.Expiry();
                    }
                    catch (System.Exception e)
                    {
                        record.Type = rate + " entry not found";
                        record.Term = e.Message;
                    }
                    //market
                    try
                    {
                        // If the configuration lookup failed, quote is still null, so this throws
                        // and the record also gets the data-not-found message.
                        quote.SetMarketData(date, marketDb);
                        record.QuoteValue = Quotes.QuoteConverter.Convert(quote.Type, quote.GetInitialValue(), false);
                    }
                    catch (System.Exception e)
                    {
                        record.QuoteValue = rate + " data not found: " + e.Message;
                    }
                    report.Add(record);
                }
            }
            return report.ToArray();
        }

    }

    public class MarketRate
    {
        public string ID {get; set;}
        public bool Include {get; set;}
        public double Shift {get; set;}
        public MarketRate() {}
    }

    public class ConvexityModel
    {
        public string Type {get; set;}
        public double MeanReversion {get; set;}
        public double Volatility {get; set;}
        public ConvexityModel() {}
    }

    public class ZeroCurveReport
    {
        public string ID {get; set;}
        public string Term {get; set;}
        public string Type {get; set;}
        public object QuoteValue {get; set;}
        public string PillarDate {get; set;}
        public double DiscountFactor {get; set;}
        public double Shift {get; set;}
        public ZeroCurveReport() {} 
    }

}
