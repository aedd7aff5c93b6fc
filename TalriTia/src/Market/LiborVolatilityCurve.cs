/*
 * Holds piecewise-constant caplet vols with one value per cap segment, where node i covers the
 * fixings that end at capFixings[i].
 */
using System;

namespace TalriTia.Market
{
    public class LiborVolatilityCurve
    {
        public LiborVolatilityCurve(Date[] capFixings_)
        {
            capFixings = capFixings_;
            n = capFixings.Length;
            liborVols = new double[n];
        }

        /// <summary>
        /// Dates up to the first node take the first vol, and dates after the second-to-last node
        /// take the last vol. A date between nodes takes the vol of the next node, and a date equal
        /// to a node takes that node's vol.
        /// </summary>
        public double Interpolate(Date date)
        {            
            if( date <= capFixings[0])
            {
                return liborVols[0];
            }
            if (date > capFixings[n-2])
            {
                return liborVols[n-1];
            }
            int i = capFixings.UpperBound(date);
            if(date == capFixings[i-1])
            {
                return liborVols[i-1];
            }
            return liborVols[i];
        }

        public void Insert(int position, double vol)
        {
            if(position >= n)
            {
                throw new Exception("Invalid position in Libor volatility curve");
            }
            liborVols[position] = vol;
        }

        /// <summary>
        /// The curve's own array is returned, so edits by the caller change the curve.
        /// </summary>
        public double[] Volatilities()
        {
            return liborVols;
        }

        Date[] capFixings;
        double[] liborVols;
        int n;
    }
}
