/*
 * Builds an FX volatility surface from ATM, risk reversal and butterfly quotes at 25 and 10 delta,
 * and optionally at 5 delta. For each expiry it turns the quotes into put-side and call-side delta
 * vols. It can add two extrapolated wing points at each end. It then converts every delta to a
 * strike using a forward or spot delta, with or without premium adjustment. The resulting grid of
 * times, forwards, strikes and vols is passed to zeroSurface. Recalibration runs when the quotes
 * or the FX index counter have changed, following the same snapshot-then-calibrate order as the
 * cap surface.
 */
using System;
using System.Collections.Generic;
using Generic = System.Collections.Generic;
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Solvers;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using FuncExt = TalriTia.Maths.Functions;
using Option = TalriTia.Market.Quotes.Option;

namespace TalriTia.Market
{
    public class FXSurface : VolatilitySurface
    {
        #region Set

        /// <summary>
        /// CheckFXQuotes compares each quote row with nFXQuotes, which SetQuoteList assigns.
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            fxIndex = (SpotFXIndex)IndexFactory.Get(SpotFXID, db, unique);

            spotCdr = new Calendar(SpotCalendars.ToList());
            valCdr = new Calendar(ValueCalendars.ToList());

            for (int e=0;e < nExpiries; ++e)
            {
                CheckFXQuotes(quotes[e]);
            }
            // A sign of -1 for premium-adjusted quotes shifts the short-dated ATM strike below the
            // forward instead of above it.
            currencySign = PremiumAdjusted ? -1.0 : 1.0;
        }

        protected override Option[][] SetQuoteList(DataBase db, bool unique, out Period[] expiries)
        {
            // The quote order per expiry is ATM, RR25, BF25, RR10, BF10, then RR5 and BF5 when
            // 5-delta quotes are used.
            nFXQuotes = Use5Deltas ? 7 : 5;
            string strikeTpe = "";
            // The pair is read as three characters, a separator, then three characters. For
            // example, EUR/USD gives the root EURUSDVol and quote IDs such as EURUSDVol1MRR25.
            string baseCcy = CurrencyPair.Substring(0, 3);
            string quoteCcy = CurrencyPair.Substring(4, 3);            
            rootName = baseCcy + quoteCcy + "Vol"; 

            int nQuotes = QuoteList.Length;
            Option[][] newQuotes = new Option[nQuotes][].SetSize(nFXQuotes);
            expiries = new Period[nQuotes];

            for (int t = 0; t < nQuotes; t++)
            {
                Option[] options = new Option[nFXQuotes];
                string term = QuoteList[t];
                Period expiry = new Period(term);
                string adrID = RootName(term);

                for (int s = 0; s < nFXQuotes; s++)
                {
                    string id;                    
                    double K;
                    if (s == 0)
                    {
                        strikeTpe = "ATM";
                        // StrikeValue holds the delta level in percent, with 50 marking ATM.
                        K = 50;
                        id = adrID + "ATM";
                    }
                    else if (s == 1)
                    {
                        strikeTpe = "RR";
                        K = 25;
                        id = adrID + "RR25";
                    }
                    else if (s == 2)
                    {
                        strikeTpe = "BF";
                        K = 25;
                        id = adrID + "BF25";
                    }
                    else if (s == 3)
                    {
                        strikeTpe = "RR";
                        K = 10;
                        id = adrID + "RR10";
                    }
                    else if (s == 4)
                    {
                        strikeTpe = "BF";
                        K = 10;
                        id = adrID + "BF10";
                    }
                    else if (s == 5 && Use5Deltas)
                    {
                        strikeTpe = "RR";
                        K = 5;
                        id = adrID + "RR5";
                    }
                    else if (s == 6 && Use5Deltas)
                    {
                        strikeTpe = "BF";
                        K = 5;
                        id = adrID + "BF5";
                    }
                    else
                    {
                        throw new Exception("Mismatch in FX smile format");
                    }
                    Option q = new Option()
                    {
                        ID = id,
                        Type = "Option",
                        Currency = quoteCcy,
                        Expiry = expiry,
                        StrikeType = strikeTpe,
                        StrikeValue = K
                    };
                    ObjectFactory<Quote>.Add(id, q);
                    options[s] = q;
                }
                newQuotes[t] = options;
                expiries[t] = expiry;
            }
            return newQuotes;
        }

        public string RootName(string term)
        {            
            return rootName + term;
        }

        private void CheckFXQuotes(Option[] options)
        {
            string header = "Invalid FX quote format";

            // A quote row must have exactly the expected count, and ATM must come first.
            if (options.Length != nFXQuotes)
            {
                throw new Exception(header);
            }

            if (options[0].StrikeType != "ATM")
            {
                throw new Exception(header);
            }
            if (options[1].StrikeType != "RR" && !options[1].StrikeValue.EqualTo(25.0))
            {
                throw new Exception(header);
            }
            if (options[2].StrikeType != "BF" && !options[2].StrikeValue.EqualTo(25.0))
            {
                throw new Exception(header);
            }
            if (options[3].StrikeType != "RR" && !options[3].StrikeValue.EqualTo(10.0))
            {
                throw new Exception(header);
            }
            if (options[4].StrikeType != "BF" && !options[4].StrikeValue.EqualTo(10.0))
            {
                throw new Exception(header);
            }
            if (Use5Deltas)
            {
                if (options[5].StrikeType != "RR" && !options[5].StrikeValue.EqualTo(5.0))
                {
                    throw new Exception(header);
                }
                if (options[6].StrikeType != "BF" && !options[6].StrikeValue.EqualTo(5.0))
                {
                    throw new Exception(header);
                }
            }
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);            
            fxIndex.SetMarketData(date, db);
        }

        protected override bool NeedsCalibration(Date date)
        {            
            // The FX index is calibrated and its counter is stored on every call, even when the
            // quotes have already changed.
            bool quotesChanged = QuotesChanged();

            fxIndex.Calibrate(date);            
            bool indexChanged = fxIndex.IsRecalibrated(fxIdx);
            fxIdx = fxIndex.CalibrationIdx();

            return quotesChanged || indexChanged;
        }

        public override void Calibrate(Date mktDate)
        {
            if (NeedsCalibration(mktDate))
            {                
                // Quote values are snapshotted into previousQuotes before the calibration grid is
                // rebuilt from them.
                for(int e = 0;  e < nExpiries; e++)
                    for(int k = 0; k < quotes[e].Length; k++)
                        previousQuotes[e][k] = quotes[e][k].GetCurrentValue();

                SetCalibrationQuotes(mktDate);
                zeroSurface.Calibrate(calibrationTimes, calibrationForwards, calibrationStrikes, calibrationVols, atmIdx);
                calibrationIdx++;
            }
        }

        /// <summary>
        /// Unlike RetrieveCalibrationTarget, this hands out the surface's own arrays, so changes
        /// made by a caller alter the calibration state.
        /// </summary>
        public void GetCalibrationTarget(out double[] times, out double[] fwds, out double[][] strikes, out double[][] vols, out int[] atmIdx_)
        {
            times = calibrationTimes;
            fwds = calibrationForwards;
            strikes = calibrationStrikes;
            vols = calibrationVols;
            atmIdx_ = atmIdx;
        }

        /// <summary>
        /// Builds a separate zero surface of the requested type from the current calibration data
        /// and leaves zeroSurface unchanged.
        /// </summary>
        public ZeroSurface CalibrateZeroSurface(string type)
        {
            var zeroSurface = ZeroSurfaceFactory.Get(type);
            zeroSurface.Calibrate(calibrationTimes, calibrationForwards, calibrationStrikes, calibrationVols, atmIdx);
            return zeroSurface;
        }

        private void SetCalibrationQuotes(Date mktDate)
        {
            // Wing extension adds two points at each end, so 5 quotes give 9 grid points.
            int n = ExtendWings ? nFXQuotes + 4 : nFXQuotes;
            calibrationTimes = new double[nExpiries];
            calibrationForwards = new double[nExpiries];
            calibrationVols = new double[nExpiries][].SetSize(n);
            calibrationStrikes = new double[nExpiries][].SetSize(n);

            for (int e=0; e < nExpiries;++e)
            {
                List<double> sigma = new List<double>();
                List<double> strike = new List<double>();

                double[] vol = previousQuotes[e];
                double sigmaATM = vol[0];
                double dSigma25 = vol[1];
                double iSigma25 = vol[2];
                double dSigma10 = vol[3];
                double iSigma10 = vol[4];
                
                // M is the call side and P is the put side. With ATM 0.10, RR25 0.02 and BF25
                // 0.005, M25 = 0.10 + 0.005 + 0.01 = 0.115 and P25 = 0.095.
                double sigmaM25 = sigmaATM + iSigma25 + 0.5 * dSigma25;
                double sigmaP25 = sigmaATM + iSigma25 - 0.5 * dSigma25;

                double sigmaM10 = sigmaATM + iSigma10 + 0.5 * dSigma10;
                double sigmaP10 = sigmaATM + iSigma10 - 0.5 * dSigma10;

                double dSigma5 = 0.0, iSigma5 = 0.0;
                double sigmaM5 = 0.0, sigmaP5 = 0.0;   
                
                if(Use5Deltas)
                {
                    dSigma5 = vol[5];
                    iSigma5 = vol[6];
                    sigmaM5 = sigmaATM + iSigma5 + 0.5 * dSigma5;
                    sigmaP5 = sigmaATM + iSigma5 - 0.5 * dSigma5;
                }
                
                // ========================== Delta vol calibration grid ==========================

                // ==================== Extend wings ====================
                if(ExtendWings)
                {
                    // The outer put vol extrapolates from the two outermost quoted put vols. With
                    // P25 0.095, P10 0.09 and WingFactor 2 it gives 0.095 + 2 × 0.005 = 0.105, and
                    // both wing points get this same vol.
                    double sigmaM = Use5Deltas ? sigmaP10 + WingFactor * Math.Abs(sigmaP5 - sigmaP10) 
                        : sigmaP25 + WingFactor * Math.Abs(sigmaP10 - sigmaP25);
                    sigma.Add(sigmaM);
                    sigma.Add(sigmaM);
                }
                // The vols run from the put wing through ATM to the call wing, which is ascending
                // strike order, and the strike list below follows the same order.
                if (Use5Deltas)
                {
                    sigma.Add(sigmaP5);
                }
                sigma.Add(sigmaP10);
                sigma.Add(sigmaP25);
                // ATM sits at index (nFXQuotes-1)/2, shifted by 2 with wings, which is what atmIdx
                // records: 5 quotes give 2, or 4 with wings.
                sigma.Add(sigmaATM);
                sigma.Add(sigmaM25);
                sigma.Add(sigmaM10);
                if(Use5Deltas)
                {
                    sigma.Add(sigmaM5);
                }
                if(ExtendWings)
                {
                    double sigmaP = Use5Deltas ? sigmaM10 + WingFactor * Math.Abs(sigmaM5 - sigmaM10) 
                        : sigmaM25 + WingFactor * Math.Abs(sigmaM10 - sigmaM25);
                    sigma.Add(sigmaP);
                    sigma.Add(sigmaP);
                }
                // ========================================================================

                atmIdx = ExtendWings ? new int[nExpiries].Set(2 + (nFXQuotes -1) / 2) : new int[nExpiries].Set( (nFXQuotes-1) / 2);

                // ========================== Set market data ==========================
                // ======== Delivery and expiry time in volatility day count =========

                Date delivery, expiry;
                TimeUnit unit = expiries[e].units();
                // For day and week tenors the period is counted from the market date to delivery,
                // and expiry is taken SpotShift after delivery.
                if (unit == TimeUnit.Days || unit == TimeUnit.Weeks)
                {
                    delivery = spotCdr.Advance(mktDate, expiries[e], BSD, false); 
                    expiry = spotCdr.Advance(delivery, SpotShift, BSD, false);
                    
                }
                else
                {
                    // For longer tenors the period runs from the spot date to expiry. Delivery is
                    // then reached by BackwardShift1 on the value calendar and BackwardShift2 on a
                    // weekends-only calendar.
                    Date spot = valCdr.Advance(mktDate, SpotShift, BSD, false);
                    expiry = spotCdr.Advance(spot, expiries[e], BSD, false);
                    Date maturity1 = valCdr.Advance(expiry, BackwardShift1, BSD, false);
                    WeekendsOnly wknd = new WeekendsOnly();
                    delivery = wknd.Advance(maturity1, BackwardShift2, BSD, false );                    
                }
                // Time is measured to the delivery date, and that date is what expiryDates
                // records.
                double t = dayCount.YearFraction(mktDate, delivery);
                expiryDates[e] = delivery;
                calibrationTimes[e] = t;
                // ========================================================================

                // ========================== Calibrate ==========================
                double fwd = Forward(expiry);                                                
                // The forward is taken at the expiry date, not at delivery.
                calibrationForwards[e] = fwd;

                // ========================== Strike calibration grid ==========================
                double mATM = expiries[e] <= ATMSpotThreshold ? fwd * Math.Exp(currencySign * 0.5 * Math.Pow(sigmaATM, 2) * t) : fwd;                
                // Tenors up to DeltaSpotThreshold use spot delta. Tenors up to ATMSpotThreshold
                // take the ATM strike as fwd·exp(±σ²t/2), with the sign from currencySign, while
                // longer tenors use the forward itself.
                bool deltaSpot = expiries[e] <= DeltaSpotThreshold;
                
                // This discount factor only matters for spot delta, where Strike divides the delta
                // by it to turn it into a forward delta.
                double df = fxIndex.BaseCurrencyCurve().P(delivery);
                
                if (ExtendWings)
                {
                    // The outer put wing points sit at 0.1% and 1% delta, using the wing vols
                    // stored at sigma[0] and sigma[1].
                    strike.Add(Strike(fwd, 0.001, df, sigma[0], t, false, deltaSpot));
                    strike.Add(Strike(fwd, 0.01, df, sigma[1], t, false, deltaSpot));
                }
                if (Use5Deltas)
                {
                    strike.Add(Strike(fwd, 0.05, df, sigmaP5, t, false, deltaSpot));
                }
                strike.Add(Strike(fwd, 0.10, df, sigmaP10, t, false, deltaSpot));
                strike.Add(Strike(fwd, 0.25, df, sigmaP25, t, false, deltaSpot));
                strike.Add(mATM);
                strike.Add(Strike(fwd, 0.25, df, sigmaM25, t, true, deltaSpot));
                strike.Add(Strike(fwd, 0.10, df, sigmaM10, t, true, deltaSpot));
                if (Use5Deltas) { 
                    strike.Add(Strike(fwd, 0.05, df, sigmaM5, t, true, deltaSpot));
                }
                if (ExtendWings)
                {
                    // With wings the call wing vols are the last two entries: for 5 quotes sigma
                    // has 9 entries, so these are indices 7 and 8.
                    strike.Add(Strike(fwd, 0.01, df, sigma[nFXQuotes + 2], t, true, deltaSpot));
                    strike.Add(Strike(fwd, 0.001, df, sigma[nFXQuotes + 3], t, true, deltaSpot));
                }
                calibrationVols[e] = sigma.ToArray();
                calibrationStrikes[e] = strike.ToArray();
            }
        }

        /// <summary>
        /// Converts a delta to a strike. Without premium adjustment this is the closed form K =
        /// F·exp(v − ω·z·σ√t). For a 0.25 call with σ√t 0.1, v is 0.005 and z about −0.6745, so K
        /// is about F·exp(0.0725), roughly 1.075F. With premium adjustment it solves x·N(−ω(ln x +
        /// v)/σ√t) = delta for x = K/F.
        /// </summary>
        private double Strike(double fwd, double deltaPercent, double df, double vol, double t, bool isCall, bool deltaSpot)
        {
            double K;

            double discount = deltaSpot ? df : 1.0;
            double stDev = vol * Math.Sqrt(t);
            double v = 0.5 * Math.Pow(stDev, 2.0);
            double z = NormalFunction.CumulativeInverse(deltaPercent / discount);
            double omega = isCall ? 1.0 : -1.0;
            
            //OTM as delta
            if (!PremiumAdjusted)
            {
                K = fwd * Math.Exp(v - omega * z * stDev);
            }
            else
            {
                // Two roots might exist in general (an assumption is made one is greater than one).
                double eps = 1e-7;
                int maxIt = 1000;
                // The non-adjusted strike ratio is used as the upper end of the search bracket.
                double lBoundX = Math.Exp(v - omega * z * stDev);                
                double uBoundX;
                ZBrent solver;
                if(isCall)
                {
                    // The root of MaxDelta is where the premium-adjusted call delta peaks, so the
                    // bracket lies on the side of that peak that contains the non-adjusted strike.
                    double maxX = new ZBrent(-7.0, 7.0, maxIt, eps).Solve(new MaxDelta(stDev), 0.0);

                    uBoundX = Math.Exp(-v - stDev * maxX);
                    solver = new ZBrent(uBoundX, lBoundX, maxIt, eps);
                }
                else
                {
                    // For puts the lower end of the bracket is a fixed far-out point at seven
                    // standard deviations.
                    double maxX = 7.0;
                    uBoundX = Math.Exp(-v - stDev * maxX);
                    solver = new ZBrent(uBoundX, lBoundX, maxIt, eps);
                }
                double x = solver.Solve(new PremiumAdjustedDelta(stDev, v, omega), deltaPercent / discount);
                K = fwd * x;
            }
            return K;
        }

        #endregion

        #region retrieve calibrated

        public override double Forward(Date expiry)
        {
            return fxIndex.Forward(expiry, false);
        }

        /// <summary>
        /// Periods are returned in place of times. With wings, two points are dropped from each end
        /// of every row: m = length − 4, starting at index 2.
        /// </summary>
        public void RetrieveCalibrationTarget(
            out Period[] times, out Date[] expDates, out double[] forwards, out double[][] strikes, out double[][] vols)
        {
            times = expiries.Copy();
            expDates = expiryDates.Copy();
            forwards = calibrationForwards.Copy();
            if (ExtendWings)
            {
                int n = times.Length;
                strikes = new double[n][];
                vols = new double[n][];
                for (int i = 0; i < n; ++i)
                {
                    int m = calibrationStrikes[i].Length - 4;
                    strikes[i] = new double[m];
                    vols[i] = new double[m];

                    for (int k = 0; k < m; ++k)
                    {
                        strikes[i][k] = calibrationStrikes[i][2 + k];
                        vols[i][k] = calibrationVols[i][2 + k];
                    }
                }
                return;
            }
            strikes = calibrationStrikes.Copy();
            vols = calibrationVols.Copy();
        }

        public override int NumberStrikes()
        {
            // This also resets nFXQuotes from Use5Deltas.
            return nFXQuotes = Use5Deltas ? 7 : 5;
        }

        #endregion

        public string CurrencyPair { get; set; }
        public string SpotFXID { get; set; }

        public bool Use5Deltas { get; set; }
        public bool ExtendWings { get; set; }
        public double WingFactor { get; set; }
        public bool PremiumAdjusted { get; set; }
        public Period ATMSpotThreshold { get; set; }
        public Period DeltaSpotThreshold { get; set; }

        public BusinessDayConvention BSD { get; set; }
        public Calendars SpotCalendars { get; set; }
        public Calendars ValueCalendars { get; set; }

        public Period SpotShift { get; set; }
        public Period BackwardShift1 { get; set; }
        public Period BackwardShift2 { get; set; }

        #region Auxiliary Data

        SpotFXIndex fxIndex; 
        int nFXQuotes;
        double[] calibrationForwards;
        double[][] calibrationVols;
        double[][] calibrationStrikes;
        int[] atmIdx;
        double currencySign;

        Calendar spotCdr;
        Calendar valCdr;
        string rootName;
        int fxIdx = -1;
        #endregion
    }

    #region Auxiliary Functions

    /// <summary>
    /// Its root in x is where the derivative of exp(−v − σ√t·x)·N(x) vanishes, which is the d2 of
    /// the largest premium-adjusted call delta.
    /// </summary>
    internal class MaxDelta : Function
    {
        public MaxDelta(double stDev_)
        {
            stDev = stDev_;
        }

        public override double Value(double x)
        {
            return FuncExt.NormalFunction.Cumulative(x)
                    - Math.Exp(-0.5 * Math.Pow(x, 2.0)) / Constant.C_SQRT2PI / stDev;
        }

        double stDev;
    }

    /// <summary>
    /// Evaluates the premium-adjusted delta as a function of the strike ratio x = K/F, with coeff =
    /// −ω/σ√t.
    /// </summary>
    internal class PremiumAdjustedDelta : Function
    {
        public PremiumAdjustedDelta(double stDev_, double v_, double w_)
        {
            coeff = -w_ / stDev_;
            v = v_;
        }

        public override double Value(double x)
        {
            return x * FuncExt.NormalFunction.Cumulative(coeff * (Math.Log(x) + v));
        }
        
        double coeff;
        double v;
    }
    #endregion
}
