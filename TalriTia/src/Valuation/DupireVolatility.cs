using System;
using TalriTia.Maths.Interpolations;

namespace TalriTia.Valuation
{
    /*!
     * \class DupireVolatility
     * 
     * Creates a Dupire volatility
     * 
     */
    public class DupireVolatility : LocalVolatility
    {
        private const double timeEpsilon = 1e-13;                   /*! Time tolerance for time floating equality */
        private const double spotEpsilon = 1e-13;                   /*! Spot tolerance for floating equality */

        /// <summary>
        /// parameterTimes must be ascending. Each parameterSpots[k] must be ascending and aligned
        /// element by element with parameterVols[k].
        /// </summary>
        private double[] parameterTimes;                            /*! Exogenous time grid */
        private double[][] parameterSpots;                          /*! Exogenous spot grid */
        private double[][] parameterVols;                           /*! Exogenous continuously compounded volatility grid */

        private double[][] discretizedSpots;                        /*! The spot grid, at each time interval */
        private double[][] discretizedVars;                         /*! The integrated variance grid, at each time interval */

        private LinearInterpolation interpolation;                  /*! Interpolating class to use */

        /*!
         * \brief Constructor
         * 
         * Instantiates the interpolation class
         */
        /// <summary>
        /// Constructor
        /// Instantiates the interpolation class
        /// </summary>
        public DupireVolatility()
        {
            interpolation = new LinearInterpolation(1.0000000000000002e-14);
        }

        /*!
         * \brief Sets the exogenous parameters (time, points and volatilities)
         * 
         * \param parameterTimes_ The exogenous time grid
         * \param parameterSpost_ The exogenous spot vectors (points in the volatility surface)
         * \param parameterVols_ The exogenous continuously compoundded volatilities vectors (values in the volatility surface)
         * 
         */
        public void SetParameters(double[] parameterTimes_, double[][] parameterSpots_, 
                                  double[][] parameterVols_)
        {
            parameterTimes = parameterTimes_;
            parameterSpots = parameterSpots_;
            // Stored without any precomputation, so SetTimeGrid must be called after this before
            // Variance is used.
            parameterVols = parameterVols_;
        }

        /*!
         * \brief Sets the time discretization consistently with any spot grid. Note that this only
         * applies when a spot grid coincides at each delivery times.
         * 
         * \param timeGrid The time grid for the simulation
         * 
         */
        public override void SetTimeGrid(double[] timeGrid)
        {
            // nSpots comes from the first slice, so every spot slice must have this same length.
            int nMax = timeGrid.Length - 1, nSpots = parameterSpots[0].Length; //by convention, all parameterSpots grids have the same lengths
            discretizedSpots = new double[nMax][].SetSize(nSpots);
            discretizedVars = new double[nMax][].SetSize(nSpots);
            for (int i = 0; i < nMax; i++)
            {
                double ts = timeGrid[i], te = timeGrid[i + 1];
                // Parameter node indices at the step's start and end. The step's variance
                // integrates vol squared across every node between them.
                int idxBoundSpot = parameterTimes.UpperBound(ts, timeEpsilon) - 1;
                int idxBoundEnd = parameterTimes.UpperBound(te, timeEpsilon) - 1;
                double[] discretizedVars = (new double[nSpots]).Set(0.0);
                // Spots come from the slice active at the step's start. Vols from later slices are
                // interpolated onto these same spots for the whole step.
                double[] spots = parameterSpots[idxBoundSpot].Copy();
                // The whole step lies inside one parameter interval, so the variance is vol
                // squared * (te - ts).
                if (idxBoundSpot == idxBoundEnd)
                {
                    for (int j = 0; j < nSpots; j++)
                    {
                        discretizedVars[j] = System.Math.Pow(InterpolateVolatility(idxBoundSpot, spots[j]), 2) * (te - ts);
                    }
                }
                else
                {
                    // First partial interval, from ts up to the next parameter node.
                    double dt = parameterTimes[idxBoundSpot + 1] - ts;
                    for (int j = 0; j < nSpots; j++)
                    {
                        discretizedVars[j] = System.Math.Pow(InterpolateVolatility(idxBoundSpot, spots[j]), 2) * dt;
                    }
                    // Whole parameter intervals strictly inside the step.
                    for (int k = idxBoundSpot + 1; k < idxBoundEnd; k++)
                    {
                        dt = parameterTimes[k + 1] - parameterTimes[k];
                        for (int j = 0; j < nSpots; j++)
                        {
                            discretizedVars[j] += System.Math.Pow(InterpolateVolatility(k, spots[j]), 2) * dt;
                        }
                    }
                    // Last partial interval, from the final node up to te. With nodes [0, 1], vols
                    // 0.2 then 0.3, and a step from 0.5 to 1.5: 0.04 * 0.5 + 0.09 * 0.5 = 0.065.
                    dt = te - parameterTimes[idxBoundEnd];
                    for (int j = 0; j < nSpots; j++)
                    {
                        discretizedVars[j] += System.Math.Pow(InterpolateVolatility(idxBoundEnd, spots[j]), 2) * dt;
                    }
                }
                this.discretizedSpots[i] = spots;
                this.discretizedVars[i] = discretizedVars;
            }
        }

        /*!
         * \brief Gets a flat extrapolated value of a volatility on a time index
         * 
         * 
         * \param idx Time index to search for the volatility
         * \param x Spot value to be interpolated
         * 
         * \return a double with the volatility
         */
        private double InterpolateVolatility(int idx, double x)
        {
            // Flat extrapolation outside the slice's spot range, linear interpolation inside it.
            if (x < parameterSpots[idx][0]) return parameterVols[idx][0];
            else if (x > parameterSpots[idx].Back()) return parameterVols[idx].Back();
            else return interpolation.Interpolate(x, parameterSpots[idx], parameterVols[idx]);
        }

        /*!
         * \brief (Not used) Sets the time discretization consistently with any spot grid. Note that this 
         * was intended to be consistent when spot grid change in every call (Not currently implemented)
         * 
         * \param timeGrid The time grid for the simulation
         * \param spotGrid The spot grids for the simulation
         * 
         */
        public override void SetLattice(double[] timeGrid, double[][] spotGrid)
        {
            throw new Exception("Configuration of lattice variance not supported for Dupire model");
        }
        /*!
         * \brief (Not used) 
         * 
         * 
         * \param timeIdx The time index
         * \param spotIdx The spot index
         * 
         * \return a double with the volatility   
         */
        public override double Variance(int timeIdx, int spotIdx)
        {
            throw new Exception("Lattice variance not supported for Dupire model");
        }

        /*!
         * \brief Returns the discretized and interpolated variance
         *  
         * \param timeIdx The time index
         * \param spot The spot value
         * 
         * \return The variance obtained
         */
        public override double Variance(int timeIdx, double spot)
        {
            // Variance is interpolated linearly in spot directly, not through the vol, with flat
            // extrapolation at both ends.
            if (spot < discretizedSpots[timeIdx][0])
                return discretizedVars[timeIdx][0];
            else if (spot > discretizedSpots[timeIdx].Back()) return discretizedVars[timeIdx].Back();
            else
                return interpolation.Interpolate(spot, discretizedSpots[timeIdx], discretizedVars[timeIdx]);
        }


        /*!
         * \brief (Not implemented)
         * 
         * \param timeIdx
         * \param spot
         * 
         * \return
         */
        public override double NormalStDev(int timeIdx, double spot)
        {
            throw new NotImplementedException("Normal standard deviation not supported for Dupire model");
        }
        /*!
         * \brief (Not implemented)
         * 
         * \param timeIdx
         * \param spot
         * 
         * \return
         */
        public override double DiffNormalStDev(int timeIdx, double spot)
        {
            throw new NotImplementedException("Differential of normal standard deviation not supported for Dupire model");
        }

        /*!
         * \brief Integrates the variance recursively for a specific time-spot grid
         * 
         */
        private double Get(double ts, double te, double x)
        {
            if (te < ts) return -Get(te, ts, x);
            int idxStart = parameterTimes.UpperBound(ts, timeEpsilon);
            int idxEnd = parameterTimes.UpperBound(te, timeEpsilon);
            double unreduced = 0.0;
            double vol = GetVol(ts, x);
            if (idxStart == idxEnd) unreduced = vol * vol * (te - ts);
            else 
            {  
                // 1st iteration
                unreduced = vol * vol * (parameterTimes[idxStart] - ts);
                // Middle
                for (int i = idxStart; i < idxEnd - 1; ++i)
                {
                    vol = GetVol(parameterTimes[i], x);
                    unreduced += vol * vol * (parameterTimes[i + 1] - parameterTimes[i]);
                }
                // NthIteration (minus 1 required, as written, the last gets double-accounted)
                vol = GetVol(parameterTimes[idxEnd - 1], x);
                unreduced += vol * vol * (te - parameterTimes[idxEnd - 1]);
            }
            return unreduced;
        }

        /*!
         * \brief Interpolates a volatility based on the th ecurrent parameter spot grid
         * 
         * \param t Time to search for the current parameter spot index (skew)
         * \param x Spot value to be interpolated

         * \return the continuously compoounded volatility for the given time and spot grid
         */
        private double GetVol(double t, double x)
        {
            int idx = parameterTimes.UpperBound(t, timeEpsilon) - 1;
            if (x < 0.0) 
                throw new Exception("Negative spot values not acceptable in Dupire model");
            if (x < parameterSpots[idx][0])
            {
                return parameterVols[idx][0];
            }
            else if (x > parameterSpots[idx].Back())
            {
                return parameterVols[idx].Back();
            }
            return interpolation.Interpolate(x, parameterSpots[idx], parameterVols[idx]);
        }
    }
}
