using System;
using TalriTia.Market;

namespace TalriTia.Valuation
{
    /// <summary>
    /// The Black Surface model. The model can model any instrument whose value
    /// depends only on a volatility surface
    /// </summary>
    public class BlackSurface : Model, IVolatilitySurfaceModel
    {
        // Implied volatility surface as defined in the implied volatility factory
        private VolatilitySurface surface;
        public string VolatilitySurfaceID { get; set; }

        /// <summary>
        /// Sets the pricing model.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="unique"></param>
        public override void Set(DataBase db, bool unique)
        {
            // SetMarketData, Calibrate and AnalyticCalculator all use surface, so this must run
            // first. The cast throws if the factory returns another type for this ID.
            base.Set(db, unique);
            // attempt to find the correct volatility surface
            surface = (VolatilitySurface)ImpliedVolatilityFactory.Get(this.VolatilitySurfaceID, db, unique);
        }

        /// <summary>
        /// Sets the model market data for the pricing date
        /// </summary>
        /// <param name="d">Date</param>
        /// <param name="db">DataBase</param>
        public override void SetMarketData(Date d, DataBase db)
        {
            surface.SetMarketData(d, db);
        }

        /// <summary>
        /// The calibration routine of the Black Surface Model
        /// </summary>
        /// <param name="mktDate"></param>
        public override void Calibrate(Date mktDate)
        {
            surface.Calibrate(mktDate);
        }

        /// <summary>
        /// Get method for the volatility surface
        /// </summary>
        /// <returns></returns>
        public VolatilitySurface VolatilitySurface()
        {
            return surface;
        }

        public override AnalyticCalculator AnalyticCalculator()
        {
            // The calculator is given the surface the model holds at this moment.
            return new OptionAnalyticCalculator(surface);
        }
    }
    /// <summary>
    /// Option calculator for a display
    /// </summary>
    public class OptionAnalyticCalculator : AnalyticCalculator
    {
        private VolatilitySurface surface;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="surface_"></param>
        public OptionAnalyticCalculator(VolatilitySurface surface_)
        {
            surface = surface_;
        }

        /// <summary>
        /// Only spot FX and Libor indices are priced, and any other index throws.
        /// </summary>
        protected override double Option(Date pricing, Date fixing, double strike, bool isCall, Trades.Index index)
        {
            double fwd;
            if (index is Trades.SpotFXIndex)
            {
                fwd = ((Trades.SpotFXIndex)index).Forward(fixing, false);
            }
            else if (index is Trades.LiborIndex)
            {
                fwd = ((Trades.LiborIndex)index).Forward(fixing);
            }
            else
            {
                throw new Exception("Index " + index.Type + " not supported in calculation of option");
            }
            var dayCounter = new ModelDayCounter();
            var t = dayCounter.YearFraction(pricing, fixing);

            // The surface is queried by moneyness, not by absolute strike. Example: strike 110 on
            // forward 100 gives k = 1.1.
            var k = strike / fwd;
            // Black takes the total standard deviation. Example: volatility 0.2 over t = 0.25
            // years gives 0.1.
            double vol = surface.Volatility(t, k) * Math.Sqrt(t);
            return ClosedForms.BlackFormula.Price(fwd, strike, vol, isCall);
        }
    }
}
