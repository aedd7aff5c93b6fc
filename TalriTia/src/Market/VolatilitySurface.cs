using System.Collections.Generic;

namespace TalriTia.Market
{
    /// <summary>
    /// Superclass of volatility surface
    /// </summary>
    public abstract class VolatilitySurface : ImpliedVolatility {

        /// 
        /// Inherited methods
        /// 

        public override void Set(DataBase db, bool unique) {
            this.quotes = this.SetQuoteList(db, unique, out this.expiries);
            this.nExpiries = quotes.Length;
            expiryDates = new Date[nExpiries];
            previousQuotes = new double[nExpiries][];

            // Needs quotes and previousQuotes allocated above.
            ResetCalibration();
        }

        public override void ResetCalibration() {
            // A reset replaces the zero surface with a fresh one of ZeroSurfaceType.
            base.ResetCalibration();
            calibrationIdx = -1;

            // Zero surface building
            zeroSurface = ZeroSurfaceFactory.Get(ZeroSurfaceType);

            // Reset previous matrix of quotes for comparison
            for (int i = 0; i < nExpiries; i++) {
                // Each row is sized from its own quote count, since rows can differ in length. The
                // fixed fill value means the next QuotesChanged compares against it and not
                // against fitted quotes.
                previousQuotes[i] = new double[quotes[i].Length].Set(-3.1415926535);
            }
        }

        public override void SetOutputReport(bool output) {
            outputReport = output;
            zeroSurface.SetOutputReport(output);
        }

        public override void SetMarketData(Date date, DataBase db) {
            for (int i = 0; i < nExpiries; i++) {
                for (int j = 0; j < quotes[i].Length; j++) {
                    quotes[i][j].SetMarketData(date, db);
                }
            }
        }

        public SurfaceReport Report() {
            return zeroSurface.Report();
        }

        /// 
        /// Quote set method
        /// 

        /// <summary>
        /// Sets quotes
        /// </summary>
        /// <param name="db"></param>
        /// <param name="unique"></param>
        /// <param name="expiries"></param>
        /// <returns></returns>
        protected virtual Quotes.Option[][] SetQuoteList(DataBase db, bool unique, out Period[] expiries) {

            // Consecutive quotes with the same expiry form one row, so QuoteList must be grouped
            // by expiry. An expiry that reappears later starts a new row and adds a repeated entry
            // to expiries.
            List<Period> expiryList = new List<Period>();
            
            // Expiries are Period objects so they cannont be compared with ==
            // with start value -1D, we ensure that ==/!= comparison is always false
            Period nil = new Period("-1D");     
            Period currentExpiry = nil;

            List<Quotes.Option[]> qMat = new List<Quotes.Option[]>();
            List<Quotes.Option> expQuote = new List<Quotes.Option>();
            
            foreach (string quoteRef in QuoteList) {
                
                // Skip blank quote
                if (quoteRef == "-") continue;
                
                Quotes.Option quote = (Quotes.Option)TalriTia.Market.Quotes.QuoteFactory.Get(quoteRef, db, unique);
                Period newExpiry = quote.Expiry;

                if (newExpiry != currentExpiry) {

                    // Add current expiry to expiry list
                    expiryList.Add(newExpiry);

                    // Push new expiry quote row after the first expiry
                    if (currentExpiry != nil) qMat.Add(expQuote.ToArray()); 

                    expQuote.Clear();
                    currentExpiry = newExpiry;
                }
                expQuote.Add(quote);
            }

            // Push last expiry quotes
            qMat.Add(expQuote.ToArray());
            
            // An empty or all-blank QuoteList still yields one empty row, so quotes then has one
            // more entry than expiries.
            expiries    = expiryList.ToArray();
            return qMat.ToArray();
        }

        /// 
        /// Additional methods
        /// 

        /// <summary>
        /// Returns vol for input expiry
        /// </summary>
        /// <param name="expiry"></param>
        /// <returns></returns>
        public double Volatility(Date mktDate, Date expiry, double x) {
            double t = dayCount.YearFraction(mktDate, expiry);
            return zeroSurface.Volatility(t, x);
        }

        public double Volatility(double t, double x) {
            return zeroSurface.Volatility(t, x);
        }

        /// <summary>
        /// Returns forward on expiry
        /// </summary>
        /// <param name="expiry"></param>
        /// <returns></returns>
        public abstract double Forward(Date expiry);

        /// <summary>
        /// Number of strikes
        /// </summary>
        /// <returns></returns>
        public abstract int NumberStrikes();

        public Date[] Expiries() {
            return expiryDates;
        }

        public ZeroSurface ZeroSurface() {
            return zeroSurface;
        }

        protected bool QuotesChanged()  {
            bool result = false;
            for (int i = 0; i < nExpiries; i++) {
                if (!result) {
                    // Row lengths may differ, so the strike count is read per row.
                    for (int j = 0, nStrikes = quotes[i].Length; j < nStrikes && !result; j++) {
                       if (quotes[i][j].HasChanged(previousQuotes[i][j])) {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public Quotes.Option[][] Quotes() {
            return quotes;
        }

        /// 
        /// Private attributes
        /// 
        protected ModelDayCounter dayCount = new ModelDayCounter();
        protected ZeroSurface zeroSurface;
        protected Period[] expiries;

        protected int nExpiries;
        protected Date[] expiryDates;
        protected double[] calibrationTimes;

        protected Quotes.Option[][] quotes;
        protected double[][] previousQuotes;
        
        protected bool outputReport = false;

        public string[] QuoteList { get; set; }
    }
}
