/*
 * Holds equity and default settings for a valuation model. Set loads the equity quote and builds a
 * flat Black volatility, and SetMarketData takes the spot from market data. SpotGrid lays out a
 * grid around zero whose width grows with EquityVolatility times the square root of the horizon.
 * DividendModel and DefaultIntensityModel turn the string settings into model objects and throw on
 * unknown names. Set must run before Equity, Volatility or DividendModel, because equity and eqVol
 * stay null until it does.
 */
using System;
using System.Text;
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Valuation
{
    public class DefaultModel : Model
    {
        public string EquityID { get; set; }
        /// <summary>
        /// Read once in Set for the flat Black volatility and again on every SpotGrid call for the
        /// grid width. A later change therefore reaches SpotGrid but not eqVol until Set runs
        /// again.
        /// </summary>
        public double EquityVolatility { get; set; }
        public string DiscreteDividendType { get; set; }

        // Default related variables
        public string DefaultModelType { get; set; }
        public double DefaultIntensity { get; set; }
        public double JumpOnDefault { get; set; }
        public double FXVolatility { get; set; }
        public double FXCorrelation { get; set; }
        public string GracePeriodType { get; set; }
        public string ModelNoticePeriod { get; set; }

        private BlackVolatility eqVol;
        private SpotEquity equity;
        /// <summary>
        /// Stays 0 until SetMarketData or SetEquitySpot assigns it.
        /// </summary>
        private double eqSpot;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            equity = (SpotEquity)QuoteFactory.Get(EquityID, db, unique);
            eqVol = new BlackVolatility();
            // Flat Black volatility: the same EquityVolatility at all three points.
            eqVol.SetParameters(new double[3] { 0.0, 20.0, 40.0 }, new double[3].Set(EquityVolatility));
        }


        public override void SetMarketData(Date d, DataBase db)
        {
            // Each call overwrites eqSpot with the quote for EquityID on date d, converted as a
            // SpotEquity.
            SetEquitySpot(QuoteConverter.Convert("SpotEquity", db.GetQuote(EquityID, d), true));
        }


        /// <summary>
        /// Empty: nothing is fitted, so the model uses its property values as they were set.
        /// </summary>
        public override void Calibrate(Date mktDate)
        {
        }

        public LocalVolatility Volatility() { return eqVol; }
        public SpotEquity Equity() { return equity; }
        public double EquitySpot() { return eqSpot; }
        public void SetEquitySpot(double s) { eqSpot = s; }

        /// <summary>
        /// Builds nx+1 points spaced dx, with x[nx/2]=0. With vol 0.2, tMax 4 and percentiles
        /// 0.01/0.99: maxStdDev=0.4, quantile span ≈4.653, and nx=100 gives dx≈0.0186. For odd nx
        /// the grid is lopsided: nx=5 runs from -2dx to 3dx.
        /// </summary>
        public override double[] SpotGrid(double tMax, int nx, double lwPercentile, double upPercentile, out double dx)
        {
            var x = new double[nx + 1];
            double maxStdDev = EquityVolatility * Math.Sqrt(tMax);
            int offset = nx / 2;
            // The gap between the standard normal quantiles at the two percentiles is scaled by
            // maxStdDev and split into nx equal steps.
            dx = maxStdDev * (Maths.Functions.NormalFunction.CumulativeInverse(upPercentile) - Maths.Functions.NormalFunction.CumulativeInverse(lwPercentile)) / nx;
            x[0] = -offset * dx;
            for (int i = 1; i < nx + 1; i++)
                x[i] = x[i - 1] + dx;

            return x;
        }

        public Dividend DividendModel()
        {
            Dividend dd = null;
            // Read from the equity loaded in Set, so every dividend model gets the same schedule
            // and repo rate.
            DividendFlow[] flows = equity.DividendSchedule;
            double repo = equity.RepoRate;

            // Matching is case sensitive. Any other value, null included, falls to default and
            // throws.
            switch (DiscreteDividendType)
            {
                case "Piecewise":
                    dd = new PiecewiseDividend(flows, repo);
                    break;
                case "ZSpot":
                    dd = new ZSpotDividend(flows, repo);
                    break;
                case "Proportional":
                    // Uses the current eqSpot, so SetMarketData must run before this for
                    // "Proportional".
                    dd = new ProportionalDividend(flows, repo, eqSpot);
                    break;
                default:
                    throw new Exception("Invalid dividend model type: " + DiscreteDividendType);
            }

            return dd;
        }

        public DefaultIntensity DefaultIntensityModel()
        {
            DefaultIntensity di = null;

            switch (DefaultModelType)
            {
                // Only this case returns a model, built from the DefaultIntensity property.
                case "Deterministic":
                    di = new DeterministicIntensity(DefaultIntensity);
                    break;
                case "Takahashi":
                    // Takahashi needs different parameters
                    throw new Exception("Inputs not supported for Takahashi model");
                default:
                    throw new Exception("Invalid default intensity type: " + DefaultModelType);
            }

            return di;
        }

    }
}
