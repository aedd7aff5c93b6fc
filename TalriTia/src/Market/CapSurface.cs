/*
 * Builds a cap/floor volatility surface from a Libor index, a discount curve and a leg scheduler
 * taken from the database. It registers one option quote per term and strike. When calibrated, it
 * either takes the quotes directly as per-expiry vols (forward quotes) or strips caplet vols from
 * par cap vols through CapletStripper. It then hands times, forwards, strikes and vols to
 * zeroSurface. Recalibration runs only when the quotes, the discount curve or the index have
 * changed since the last run, which is tracked through their calibration counters.
 */
using System;
using Maths = TalriTia.Maths;
using Generic = System.Collections.Generic;
using TalriTia.Trades;
using TalriTia.Market.Quotes;
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using Option = TalriTia.Market.Quotes.Option;

namespace TalriTia.Market
{
    public class CapSurface : VolatilitySurface
    {
        #region Set

        public override void Set(DataBase db, bool unique)
        {
            // The index is resolved first because its quote supplies the currency, and
            // SetQuoteList reads that currency when it builds quote IDs.
            liborIndex = (LiborIndex)IndexFactory.Get(SpotLiborID, db, unique);
            CashRate q = liborIndex.Quote();
            currency = q.Currency;

            base.Set(db, unique);

            scheduler = (LegScheduler)SchedulerFactory.Get(SchedulerID, db, unique);
            discCurve = YieldCurveFactory.Get(DiscCurveID, db, unique);
            // The comparison ignores case, and any value other than FORWARD is treated as par cap
            // quotes that must be stripped.
            forwardQuotes = QuoteType.ToUpper() == "FORWARD";      
            relativeStrikes = StrikeType.ToUpper() == "RELATIVE";
            // Relative strikes are offsets from the forward, which only the forward-quote path
            // applies, so this combination is rejected early.
            if (relativeStrikes && !forwardQuotes)
            {
                throw new Exception("Relative strikes not supported for caplet/floorlet stripping in cap/floor surface");            
            }            
            indexCdr = new Calendar(q.GetCalendar());
            indexBsd = q.BSD();
        }

        protected override Option[][] SetQuoteList(DataBase db, bool unique, out Period[] expiries)
        {                       
            // For example, a currency of EUR gives the root EURCapFloorVol.
            rootName = currency + "CapFloorVol";

            int nQuotes = QuoteList.Length;            
            nStrikes = Strikes.Length;
            // Each row is presized to nStrikes but is then replaced by the options array built for
            // that term.
            Option[][] newQuotes = new Option[nQuotes][].SetSize(nStrikes);
            expiries = new Period[nQuotes];
            string strikeTpe = StrikeType;

            for (int t = 0; t < nQuotes; t++)
            {
                Option[] options = new Option[nStrikes];
                string term = QuoteList[t];
                Period expiry = new Period(term);

                for (int s = 0; s < nStrikes; s++)
                {
                    string id = QuoteID(term, s);
                    double K = Strikes[s];
                    Option q = new Option()
                    {
                        ID = id,
                        Type = "Option",
                        Currency = currency,
                        Expiry = expiry,
                        StrikeType = strikeTpe,
                        StrikeValue = K
                    };
                    // Each quote is also registered globally under its ID, so market data can be
                    // looked up by that ID.
                    ObjectFactory<Quote>.Add(id, q);
                    options[s] = q;
                }
                newQuotes[t] = options;
                expiries[t] = expiry;
            }
            return newQuotes;
        }

        public string QuoteID(string term, int strikeIdx)
        {
            // The strike index is shown one-based: term 5Y with strike index 0 gives root + "5Y1".
            return rootName + term + (strikeIdx + 1).ToString();
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            discCurve.SetMarketData(date, db);
            liborIndex.SetMarketData(date, db);
        }

        /// <summary>
        /// Every call calibrates both dependencies and stores their current counters before the
        /// results are combined. This keeps the stored counters current even when the quotes alone
        /// already force recalibration.
        /// </summary>
        protected override bool NeedsCalibration(Date date)
        {
            bool quotesChanged = QuotesChanged();

            discCurve.Calibrate(date);
            bool discCurveChanged = discCurve.IsRecalibrated(discCurveIdx);
            discCurveIdx = discCurve.CalibrationIdx();

            liborIndex.Calibrate(date);
            bool indexChanged = liborIndex.IsRecalibrated(indexIdx);
            indexIdx = liborIndex.CalibrationIdx();

            return quotesChanged || discCurveChanged || indexChanged;
        }

        public override void Calibrate(Date mktDate)
        {
            // The current quote values are snapshotted into previousQuotes, and that snapshot is
            // what calibration reads. Incrementing calibrationIdx afterwards lets dependents
            // detect the new state.
            if (NeedsCalibration(mktDate))
            {
                for (int e = 0; e < nExpiries; e++)
                    for (int k = 0; k < quotes[e].Length; k++)
                        previousQuotes[e][k] = quotes[e][k].GetCurrentValue();

                SetCalibrationQuotes(mktDate);
                zeroSurface.Calibrate(calibrationTimes, calibrationForwards, calibrationStrikes, calibrationVols, atmIdx);
                calibrationIdx++;
            }
        }

        private void SetCalibrationQuotes(Date mktDate)
        {                     
            // Forward quotes are already per-expiry vols, so each expiry only needs a date, a
            // time, a forward and strikes.
            if(forwardQuotes)
            {
                atmIdx = new int[nExpiries].Set(nStrikes / 2);  //Approximation (forward vs. spot ATM)
                calibrationTimes = new double[nExpiries];
                calibrationForwards = new double[nExpiries];
                calibrationVols = new double[nExpiries][].SetSize(nStrikes);
                calibrationStrikes = new double[nExpiries][].SetSize(nStrikes);

                DayCounter volDayCount = new ModelDayCounter();
                for (int e=0; e < nExpiries;++e)
                {                    
                    // The expiry date is the market date advanced by the quoted period on the
                    // index calendar with the index business-day convention.
                    Date date = indexCdr.Advance(mktDate, expiries[e], indexBsd, false);
                    double fwd = Forward(date);
                    for (int s=0;s<nStrikes;++s)
                        calibrationStrikes[e][s] = relativeStrikes ? fwd + Strikes[s] : Strikes[s];                
                    expiryDates[e] = date;
                    calibrationTimes[e] = volDayCount.YearFraction(mktDate, date);
                    calibrationForwards[e] = fwd;                    
                    // The row is copied so that a later quote snapshot does not change the vols
                    // handed to zeroSurface.
                    calibrationVols[e] = previousQuotes[e].Copy();
                }
                return;
            }
            // Par cap quotes fill the same calibration arrays through the stripper, including
            // expiryDates.
            StripCaplets(mktDate);
        }

        private void StripCaplets(Date mktDate)
        {           
            if (relativeStrikes)
            {
                throw new Exception("Relative strike definition is not supported for par cap/floor quotes");            
            }            
            // The stripper divides strikes by 100. Its expiries are the fixing dates of the
            // longest cap, not the quoted terms.
            CapletStripper.Calibrate(mktDate, discCurve, scheduler, liborIndex, expiries, Strikes,
                previousQuotes, out expiryDates, out calibrationTimes, out calibrationForwards, out calibrationStrikes, out calibrationVols);
        }

        #endregion

        #region retrieve calibrated

        public override double Forward(Date expiry)
        {
            return liborIndex.Forward(expiry);
        }

        /// <summary>
        /// Each output goes through Copy, so that reassigning the returned arrays leaves the
        /// surface's own arrays untouched.
        /// </summary>
        public void RetrieveCalibrationTarget(
            out double[] times, out Date[] expDates, out double[] forwards, out double[][] strikes, out double[][] vols)
        {
            times = calibrationTimes.Copy();
            expDates = expiryDates.Copy();
            forwards = calibrationForwards.Copy();
            strikes = calibrationStrikes.Copy();
            vols = calibrationVols.Copy();
        }

        public override int NumberStrikes()
        {
            return Strikes.Length;
        }

        #endregion

        public string DiscCurveID { get; set; }
        public string SpotLiborID { get; set; }
        public string SchedulerID { get; set; }
        public string QuoteType { get; set; }
        public string StrikeType { get; set; }

        /// <summary>
        /// On the forward-quote path strikes are used as given, while the par-quote stripper treats
        /// them as percentages.
        /// </summary>
        public double[] Strikes { get; set; }

        #region Auxiliary Data
        YieldCurve discCurve;
        LiborIndex liborIndex;
        
        int nStrikes;
        double[] calibrationForwards;
        double[][] calibrationVols;
        double[][] calibrationStrikes;
        int[] atmIdx;

        string currency;
        LegScheduler scheduler;
        Calendar indexCdr;
        BusinessDayConvention indexBsd;
        string rootName;
        bool forwardQuotes;
        bool relativeStrikes;        

        /// <summary>
        /// The -1 start means any dependency whose counter has moved off -1 is reported as changed
        /// on the first check.
        /// </summary>
        int discCurveIdx = -1;
        int indexIdx = -1;
        #endregion
    }
}
