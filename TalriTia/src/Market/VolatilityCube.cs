/*
 * Builds a swaption implied-volatility cube with one ZeroSurface per swap tenor, each fitted over
 * expiry and strike. Set resolves the scheduler and the two swap curves, creates a quote per
 * tenor, expiry and strike, and finds the single ATM strike. Calibrate recalibrates the curves and
 * refits each tenor whose quotes changed, or every tenor after a curve change, on forward swap
 * rates and absolute strikes. Lookups blend neighbouring tenor surfaces linearly in swap length,
 * flat outside the pillar range; SetCache then VolatilityWithCache do the same with cached
 * pillars.
 */
using System;

namespace TalriTia.Market
{
    /// <summary>
    /// Class for swaption volatility cube
    /// </summary>
    public class VolatilityCube : ImpliedVolatility {

        /// 
        /// Inherited methods
        /// 

        public override void Set(DataBase db, bool unique) {

            // Scheduler and curves are resolved first because the calendar and business-day
            // convention are read from the scheduler's first leg.
            scheduler       = (IRSScheduler)SchedulerFactory.Get(SchedulerID, db, unique);
            swapDiscCurve   = YieldCurveFactory.Get(SwapDiscCurveID, db, unique);
            swapProjCurve   = YieldCurveFactory.Get(SwapProjCurveID, db, unique);

            cdr = new Calendar(scheduler.Leg1Generator().Calendars.ToList());
            bsd = scheduler.Leg1Generator().BSD;

            // Tenor and expiry lists
            nExpiries = ExpiryList.Length;
            nStrikes  = StrikeList.Length;
            
            expiryList  = new Period[nExpiries];
            expiryTimes = new double[nExpiries];
            expiryDates = new Date[nExpiries];

            // SetSurfaces sets nTenors from TenorList, so it must run before tenorList and the
            // quote arrays are sized with nTenors.
            SetSurfaces();
            
            // Quote setting
            tenorList = new Period[nTenors];
            // Quotes are indexed [tenor][expiry][strike]; previousQuotes and calibrationStrikes
            // use the same layout.
            quotes    = new Quotes.Swaption[nTenors][][].SetSize(nExpiries, nStrikes);

            string cur  = Currency;
            string desc = cur + "Swaption IV";

            for (int i = 0; i < nTenors; i++) {

                // Set tenor
                Period tenor  = new Period(TenorList[i]);
                tenorList[i]  = tenor;
                string tenStr = tenor.ToString();

                for (int j = 0; j < nExpiries; j++) {

                    // Set expiry
                    Period expiry  = new Period(ExpiryList[j]);

                    // Set expiryList, no need when looping over tenors
                    if (i == 0) expiryList[j] = expiry;
                    
                    string expStr = expiry.ToString();

                    for (int z = 0; z < nStrikes; z++) {
                        
                        // Build option ID
                        string id = Currency + "SWPN" + expStr + tenStr;
                        // The quote ID is the currency, SWPN, the expiry text and the tenor text,
                        // followed by the strike's ID.
                        id += StrikeList[z].ID;

                        // Set strike
                        string sType    = StrikeList[z].Type;
                        double sValue   = StrikeList[z].Value;

                        // Create Swaption option
                        quotes[i][j][z] = new Quotes.Swaption {
                            ID            = id,
                            Currency      = cur,
                            Description   = desc,
                            Type          = "Swaption",
                            OptionExpiry  = expiry,
                            SwapTenor     = tenor,
                            GeneratorID   = SchedulerID,
                            StrikeType    = sType,
                            StrikeValue   = sValue    // To be overwritten when calibrating
                        };
                    }
                }
            }

            previousQuotes    = new double[nTenors][][].SetSize(nExpiries, nStrikes);
            calibrationStrikes = new double[nTenors][][].SetSize(nExpiries, nStrikes);
            calibrationForwards = new double[nTenors][].SetSize(nExpiries);

            // Find the ATM index
            bool foundATM = false;
            // Exactly one strike of type ATM is allowed, and its index is stored for every expiry
            // in atmIdx, since all expiries share the strike list.
            int pos = -1;

            for (int i = 0; i < nStrikes; i++) { 
                if (StrikeList[i].Type == "ATM") {
                    if (!foundATM) {
                        foundATM = true;
                        pos = i;
                    } else {
                        throw new Exception("Incorrect definition of swaption cube: two ATM strikes found");
                    }
                }
            }

            if (!foundATM) {
                 throw new Exception("Incorrect definition of swaption cube: no ATM strike found");
            }

            atmIdx = new int[nExpiries].Set(pos);

            // Reset calibration
            ResetCalibration();
        }

        /// <summary>
        /// Sets calibrationIdx and both curve indices to -1, rebuilds every tenor surface from
        /// ZeroSurfaceType, and sets every stored quote value to one fixed number, so the next
        /// comparison does not start from old data.
        /// </summary>
        public override void ResetCalibration() {

            base.ResetCalibration();

            calibrationIdx = -1;
            discCurveIdx = -1;
            projCurveIdx = -1;

            SetSurfaces();

            // Reset previous matrix of quotes for comparison
            for (int i = 0; i < nTenors; i++) {
                for (int j = 0; j < nExpiries; j++) {
                    for (int z = 0; z < nStrikes; z++) {
                        previousQuotes[i][j][z] = -3.1415926535;
                    }
                }
            }
        }

        /// <summary>
        /// Both swap curves receive the market data, then each quote of every tenor, expiry and
        /// strike.
        /// </summary>
        public override void SetMarketData(Date date, DataBase db) {

            swapDiscCurve.SetMarketData(date, db);
            swapProjCurve.SetMarketData(date, db);
            
            for (int i = 0; i < nTenors; i++) {
                for (int j = 0; j < nExpiries; j++) { 
                    for (int z = 0; z < nStrikes; z++) {
                        quotes[i][j][z].SetMarketData(date, db);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the surfaces from Period tenors instead of Set. TenorList is rewritten from them
        /// because the private SetSurfaces reads its length, and the calendar and convention are
        /// stored last. Quotes and expiry arrays are not touched here.
        /// </summary>
        public void SetSurfaces(Period[] tenorList_, string zeroSurfaceType, Calendar cdr_, BusinessDayConvention bsd_) {
            ZeroSurfaceType =  zeroSurfaceType;
            tenorList = tenorList_.Copy();
            TenorList = new string[tenorList.Length];
            for (int i = 0; i < tenorList.Length; i++) {
                TenorList[i] = tenorList[i].ToString();
            }
            SetSurfaces();
            cdr = cdr_;
            bsd = bsd_;
        }

        /// <summary>
        /// Discards any existing surfaces and creates one fresh ZeroSurface per tenor string.
        /// </summary>
        private void SetSurfaces() {
            nTenors = TenorList.Length;
            zeroSurfaces   = new ZeroSurface[nTenors];
            for (int i = 0; i < nTenors; i++) {
                zeroSurfaces[i] = ZeroSurfaceFactory.Get(ZeroSurfaceType);
            }
        }

        public override void SetOutputReport(bool output) {
            outputReport = output;
            for (int i = 0; i < nTenors; i++) {
                zeroSurfaces[i].SetOutputReport(output);
            }
        }

        /// <summary>
        /// Returns true as soon as any quote of this tenor reports a change against its stored
        /// value; the break leaves the strike loop and the !result test skips the remaining
        /// expiries.
        /// </summary>
        private bool QuotesChanged(int tenorIdx) {
            bool result = false;
            for (int i = 0; i < nExpiries; i++) {
                if (!result) {
                    for (int j = 0; j < nStrikes && !result; j++) {
                       if (quotes[tenorIdx][i][j].HasChanged(previousQuotes[tenorIdx][i][j])) {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// 
        /// Calibration method/s
        /// 

        protected override bool NeedsCalibration(Date date) {

            // Calibrate yield curves
            swapDiscCurve.Calibrate(date);
            // Each curve is calibrated first, then compared with the index stored at the previous
            // call, and only then is that index replaced, so the old value is read before it is
            // overwritten.
            bool discNeedsCalibration = swapDiscCurve.IsRecalibrated(discCurveIdx);
            discCurveIdx = swapDiscCurve.CalibrationIdx();

            swapProjCurve.Calibrate(date);
            bool projNeedsCalibration = swapProjCurve.IsRecalibrated(projCurveIdx);
            projCurveIdx = swapProjCurve.CalibrationIdx();

            return (discNeedsCalibration || projNeedsCalibration);
        }

        /// <summary>
        /// A curve recalibration refits every tenor; otherwise only tenors with changed quotes are
        /// refitted and the others keep their surfaces.
        /// </summary>
        public override void Calibrate(Date date) {

            // Check if some quote has changed
            bool needsCalibration = NeedsCalibration(date);

            // Set reporting structures
            if (outputReport) {
                // A new report is built on each call; tenors that are not refitted keep an empty
                // SurfaceReport carrying only their ID.
                report = new CubeReport();
                SurfaceReport[] surfaceReports = new SurfaceReport[nTenors];
                for (int t = 0; t < nTenors; t++) {
                    surfaceReports[t] = new SurfaceReport();
                    surfaceReports[t].ID = TenorList[t].ToString();
                }
                report.SurfaceReports = surfaceReports;
            }

            // Declarations
            bool recalibrated  = false;
            // nextCalculate lets SetCalibrationQuotes compute expiry dates and times only for the
            // first refitted tenor of this call; later tenors reuse them.
            bool nextCalculate = true;
            for (int t = 0; t < nTenors; t++) {

                // Tenor refitting
                if (needsCalibration || QuotesChanged(t)) {
                
                    // Fill with current quotes up to expiry
                    for (int j = 0; j < nExpiries; j++) {
                        for (int z = 0; z < nStrikes; z++) {
                            // The snapshot of current values becomes both the baseline for the
                            // next QuotesChanged and the implied vols passed to the surface fit.
                            previousQuotes[t][j][z] = quotes[t][j][z].GetCurrentValue();
                        }
                    }

                    // Fill arrays
                    SetCalibrationQuotes(date, t, ref nextCalculate);

                    // All tenors share expiryTimes and atmIdx; forwards and strikes are those of
                    // tenor t.
                    zeroSurfaces[t].Calibrate(expiryTimes, calibrationForwards[t], calibrationStrikes[t], 
                        previousQuotes[t], atmIdx);

                    // Report
                    if (outputReport) {
                        report.SurfaceReports[t] = zeroSurfaces[t].Report();
                    }

                    recalibrated = true;
                }
            }
            
            if (recalibrated) {
                // Rises once per call in which at least one tenor was refitted, whatever their
                // number.
                calibrationIdx++;
            }
        }

        /// <summary>
        /// Forwards are computed per expiry before the strikes because Relative and ATM strikes are
        /// built from the tenor's forward.
        /// </summary>
        private void SetCalibrationQuotes(Date mktDate, int tenorIdx, ref bool calculateExpiries) {

            // Calculate expiries if needed
            if (calculateExpiries) {
                for (int j = 0; j < nExpiries; j++) {
                    // Each expiry date advances the market date by the expiry period on the
                    // calendar with the business-day convention, and its time is the year fraction
                    // from the market date.
                    Date expiryDate  = cdr.Advance(mktDate, expiryList[j], bsd, false);
                    expiryDates[j] = expiryDate;
                    expiryTimes[j]   = dayCount.YearFraction(mktDate, expiryDate);
                }
                calculateExpiries = false;
            }
            
            // Calculate swap rates and strikes
            for (int j = 0; j < nExpiries; j++) {

                // Forward swap rate
                double fwd = scheduler.SwapRate(expiryDates[j], tenorList[tenorIdx], swapDiscCurve, swapProjCurve);
                calibrationForwards[tenorIdx][j] = fwd;

                for (int z = 0; z < nStrikes; z++) { 
                    
                    // Strike
                    string pType = StrikeList[z].Type;
                    if (pType == "Absolute") {
                        // Strike values are in percent: Absolute 2.5 gives 0.025, Relative 0.5
                        // with forward 0.03 gives 0.035, and ATM takes the forward; any other type
                        // throws.
                        calibrationStrikes[tenorIdx][j][z] = (StrikeList[z].Value / 100.0);
                    } else if (pType == "Relative") {
                        calibrationStrikes[tenorIdx][j][z] = fwd + (StrikeList[z].Value / 100.0);
                    } else if (pType == "ATM") {
                        calibrationStrikes[tenorIdx][j][z] = fwd;
                    } else {
                        throw new Exception("Invalid strike type in swaption cube");
                    }
                }
            }
        }

        /// 
        /// Additional methods
        /// 

        // Black swaption price
        public virtual double ForwardBlackPrice(Date valDate, Date expiry, 
            Date tenor, object strike, string optionType, out double vol) {

            // Calculate swap rate
            double fwd = ForwardSwapRate(expiry, tenor);

            // Calculate strike for non-ATM options
            double sigStrike;
            // strike is either the text ATM in any letter case, which uses the forward, or a boxed
            // double taken as the absolute strike; the vol is then read at moneyness strike over
            // forward.
            if (strike.ToString().ToUpper() == "ATM") {
                sigStrike = fwd;
            } else {
                sigStrike = (double)strike;
            }

            // Calculate volaitlity
            vol = this.Volatility(valDate, expiry, tenor, sigStrike/fwd);

            // Calculate annuity
            double annuity = this.Annuity(expiry, tenor);
            // Annuity divided by the discount factor to expiry is the forward annuity, which
            // scales a Black price on the swap rate with total deviation vol*sqrt(t); PAYER is
            // priced as a call.
            double p = swapDiscCurve.P(expiry);

            // Calculate year fraction from valuation date to expiry
            ModelDayCounter dayCount = new ModelDayCounter();
            double t = dayCount.YearFraction(valDate, expiry);

            // Calculate price
            return annuity / p * 
                ClosedForms.BlackFormula.Price(fwd, sigStrike, vol * Math.Sqrt(t), optionType.ToUpper() == "PAYER");
        }

        public double Annuity(Date expiryDate, Date mtyDate) {
            return scheduler.Annuity(expiryDate, mtyDate, swapDiscCurve);
        }

        public double ForwardAnnuity(Date expiryDate, Date mtyDate) {
            return Annuity(expiryDate, mtyDate)/swapDiscCurve.P(expiryDate);
        }

        public double Volatility(Date valDate, Date expiry, Period tenor, double x) {

            // Calculate expiry time
            double t = dayCount.YearFraction(valDate, expiry);

            // Interpolation/extrapolation
            double vol;

            if (tenor <= tenorList[0]) {

                // Equality with lowest
                vol = zeroSurfaces[0].Volatility(t, x);

            } else if (tenor >= tenorList.Back()) {

                // Equality with greatest
                vol = zeroSurfaces[nTenors-1].Volatility(t, x);

            } else {

                // Locate tenor
                int pos = tenorList.UpperPeriod(tenor) - 1;

                // pos is one below UpperPeriod's result; when the tenor equals that pillar, its
                // surface is used alone.
                if (tenor == tenorList[pos]) {

                    // Vol is on pillar
                    vol = zeroSurfaces[pos].Volatility(t, x);
                
                } else {

                    // Linear in vol
                    double vol1 = zeroSurfaces[pos].Volatility(t, x);
                    double vol2 = zeroSurfaces[pos + 1].Volatility(t, x);

                    double x1 = dayCount.YearFraction(expiry, cdr.Advance(expiry, tenorList[pos], bsd, false));
                    double x2 = dayCount.YearFraction(expiry, cdr.Advance(expiry, tenorList[pos + 1], bsd, false));
                    double z  = dayCount.YearFraction(expiry, cdr.Advance(expiry, tenor, bsd, false));

                    // The weights are swap lengths in years from expiry: pillars 5Y and 10Y with a
                    // 7Y tenor give about x1 = 5, x2 = 10, z = 7, so vols 0.20 and 0.25 blend to
                    // 0.22.
                    vol = vol1 + (vol2 - vol1)/(x2 - x1) * (z - x1);
                }
            }
            return vol;
        }

        /// <summary>
        /// The maturity date is turned into a whole-month tenor before the lookup.
        /// </summary>
        public double Volatility(Date valDate, Date expiry, Date maturity, double x) {
            return Volatility(valDate, expiry, ConvertDateToTenor(expiry, maturity), x);
        }

        // Caches to speed up the volatility interpolation
        private bool useSinglePillar = false;
        private int cacheSinglePillar = 0;
        private int cachePillar2 = 0;
        private double lwT = 0.0, upT = 0.0, thisT = 0.0;
        /// <summary>
        /// Chooses the same pillars and weights as Volatility and caches each chosen surface at t.
        /// VolatilityWithCache reads this state, so SetCache must first run for the same expiry and
        /// tenor; with no blend, cachePillar2 equals the single pillar.
        /// </summary>
        public void SetCache(Date valDate, Date expiry, Period tenor) {

            // Period based
            if (tenor <= tenorList[0]) {

                // Equality with lowest
                useSinglePillar = true;
                cacheSinglePillar = 0;
                cachePillar2    = cacheSinglePillar;

            } else if (tenor >= tenorList.Back()) {

                // Equality with greatest
                useSinglePillar = true;
                cacheSinglePillar = nTenors - 1;
                cachePillar2    = cacheSinglePillar;

            } else {

                // Locate tenor
                int pos = tenorList.UpperPeriod(tenor) - 1;

                if (tenor == tenorList[pos]) {

                    // Vol is on pillar
                    useSinglePillar = true;
                    cacheSinglePillar = pos;
                    cachePillar2    = cacheSinglePillar;
                } else {

                    useSinglePillar = false;
                    cacheSinglePillar = pos;
                    cachePillar2    = pos + 1;

                    // Set cache
                    lwT  = dayCount.YearFraction(expiry, cdr.Advance(expiry, tenorList[pos], bsd, false));
                    upT  = dayCount.YearFraction(expiry, cdr.Advance(expiry, tenorList[pos + 1], bsd, false));
                    thisT= dayCount.YearFraction(expiry, cdr.Advance(expiry, tenor, bsd, false));
                }
            }
            
            // Set cache for zero surface based on pillars
            double t = dayCount.YearFraction(valDate, expiry);
            zeroSurfaces[cacheSinglePillar].Cache(t);
            if (!useSinglePillar) {
                zeroSurfaces[cachePillar2].Cache(t);
            }
        }

        /// <summary>
        /// Blends with the stored lwT, upT and thisT; t should be the time SetCache used, because
        /// the surfaces' caches were built for it.
        /// </summary>
        public double VolatilityWithCache(double t, double x) {

            double result;

            if (useSinglePillar) {

                result = zeroSurfaces[cacheSinglePillar].VolatilityWithCache(t, x);
            } else {

                double vol1 = zeroSurfaces[cacheSinglePillar].VolatilityWithCache(t, x);
                double vol2 = zeroSurfaces[cachePillar2].VolatilityWithCache(t, x);
                result = vol1 + (vol2 - vol1)/(upT - lwT) * (thisT - lwT);
            }

            return result;
        }

        // Converting date to tenor date
        private Period ConvertDateToTenor(Date expiry, Date maturity) {
            // The year fraction is rounded to whole months: 2.5 years gives 30 months, 4.96 gives
            // 60.
            return new Period((int)Math.Round(dayCount.YearFraction(expiry, maturity)*12), 
                TimeUnit.Months);
        }

        // Retriever methods
        public string Currency { get; set; }
        public string SchedulerID { get; set; }
        public string SwapDiscCurveID { get; set; }
        public string SwapProjCurveID { get; set; }
        public string[] ExpiryList { get; set; }
        public string[] TenorList { get; set; }
        public SwaptionStrike[] StrikeList { get; set; }

        /// <summary>
        /// Returns the data of the last fit: forwards and absolute strikes per tenor and expiry,
        /// and the snapshot of quote values used as vols.
        /// </summary>
        public void RetrieveCalibrationTarget(out Period[] expTerms, out Period[] tenTerms, out Date[] expDates,
            out double[][] forwards, out double[][][] strikes, out double[][][] vols) {

            expTerms  = expiryList.Copy();
            tenTerms  = tenorList.Copy();
            expDates  = expiryDates.Copy();
            forwards  = calibrationForwards.Copy();
            strikes   = calibrationStrikes.Copy();
            vols      = previousQuotes.Copy();
        }

        /// <summary>
        /// Throws unless reporting was switched on through SetOutputReport.
        /// </summary>
        public CubeReport Report() {
            if (outputReport) {
                return report;
            } else {
                throw new Exception("Reporting not set for chosen surface");
            }
        }

        public ZeroSurface ZeroSurface(int idx) {
            return zeroSurfaces[idx];
        }

        public Date[] Expiries() {
            return expiryDates;
        }

        public YieldCurve SwapDiscountCurve() {
            return swapDiscCurve;
        }

        public YieldCurve SwapProjectionCurve() {
            return swapProjCurve;
        }

        public IRSScheduler Scheduler() {
            return scheduler;
        }

        public double ForwardSwapRate(Date expiryDate, Date mtyDate) {
            return scheduler.SwapRate(expiryDate, mtyDate, swapDiscCurve, swapProjCurve);
        }

        /// <summary>
        /// Returns the maturity of each tenor from expiry i, in tenorList order; expiryDates is
        /// filled by a calibration.
        /// </summary>
        public Date[] TenorDates(int i)
        {
            Date expiry = this.expiryDates[i];

            Date[] dates = new Date[nTenors];
            for (int z = 0; z < nTenors; z++)
            {
                dates[z] = this.scheduler.Maturity(expiry, this.tenorList[z]);
            }

            return dates;
        }

        public Quotes.Swaption[][][] Quotes() {
            return quotes;
        }

        /// <summary>
        /// Private attributes
        /// </summary>
        private ModelDayCounter dayCount = new ModelDayCounter();
        private ZeroSurface[] zeroSurfaces;

        private int nExpiries;
        private int nTenors;
        private int nStrikes;

        private Period[] expiryList;
        private Period[] tenorList;
        private int[] atmIdx;

        private double[] expiryTimes;
        private Date[] expiryDates;

        private Quotes.Swaption[][][] quotes;
        /// <summary>
        /// Last quote values seen per tenor, expiry and strike; they are also the vols handed to
        /// the surface fits.
        /// </summary>
        private double[][][] previousQuotes;

        private double[][][] calibrationStrikes;
        private double[][] calibrationForwards;

        private IRSScheduler scheduler;
        private Calendar cdr;
        private BusinessDayConvention bsd;
        private YieldCurve swapDiscCurve;
        private YieldCurve swapProjCurve;
        /// <summary>
        /// Curve calibration indices recorded at the last NeedsCalibration call.
        /// </summary>
        private int discCurveIdx;
        private int projCurveIdx;

        protected bool outputReport = false;
        protected CubeReport report;
    }

    public class CubeReport {

        public SurfaceReport[] SurfaceReports { get; set; }

    }
}
