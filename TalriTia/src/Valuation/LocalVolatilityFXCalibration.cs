/*
 * Holds the FX volatility surface and builds the model time grid from its expiries.
 */
using System;
using static System.Math;
using TalriTia.Market;

namespace TalriTia.Valuation
{
    public class LocalVolatilityFXCalibration
    {
        protected VolatilitySurface baseSurface;
        public LocalVolatilityFXCalibration(VolatilitySurface baseSurface_) { baseSurface = baseSurface_; }

        protected double[] TimeGrid(Date mktDate)
        {
            Date[] dates = baseSurface.Expiries();
            int nT = dates.Length + 1; //+1 due to an effective 0 expiry
            // The grid has a leading 0 before the expiries' year fractions; e.g. expiries at 0.5
            // and 1.0 give [0, 0.5, 1.0].
            double[] tGrid = new double[nT];
            tGrid[0] = 0.0;
            ModelDayCounter modelTime = new ModelDayCounter();
            for (int ii = 1; ii < nT; ii++)
            {
                tGrid[ii] = modelTime.YearFraction(mktDate, dates[ii - 1]);
            }
            return tGrid;
        }
    }
}
