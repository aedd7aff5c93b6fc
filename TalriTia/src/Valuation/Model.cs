using System;
using System.Globalization;
using TalriTia.Trades;
using TalriTia.Maths.BrownianPaths;

namespace TalriTia.Valuation
{
    /*!
     * \class Model
     * 
     * Abstract class wrapping all the usability on a short rate model
     * 
     */
    public abstract class Model : ObjectType
    {
        /// <summary>
        /// Included for Ibor calibration identification during dynamic programming
        /// </summary>
        protected int calibrationIdx;

        /// <summary>
        /// Set only through SetCalculateAll; derived models decide what it means.
        /// </summary>
        protected bool calculateAll;

        public bool CalibrateModel { get; set; }

        /*!
         * \brief Sets the necessary market data to the model calibration and simulation settings
         * 
         * \param d The market calibration date
         * \param db Database with the necessary market and exogenous information
         */
        public abstract void SetMarketData(Date d, DataBase db);

        /*!
         * \brief Calibrates the model given a market date
         * 
         * \param mktDate Market calibration date
         * 
         */
        public abstract void Calibrate(Date mktDate);

        /// <summary>
        /// The default throws, so only models that support dependent calibrations override it.
        /// </summary>
        protected virtual bool NeedsCalibration(Date date)
        {
            throw new System.Exception("Dependent calibrations not implemented for model: " + ID);
        }

        public bool IsRecalibrated(int idx)
        { 
            // Any mismatch reports a recalibration. A caller that cached 3 gets true once the
            // model moves to 4, or after ResetCalibration sets -1.
            return idx == this.calibrationIdx ? false : true;
        }       

        /*!
         * \brief Gets the model calibration index (used in the stopping times object).
         * 
         * Model cavching mechanism to know when to prolong previous stopping times
         * 
         * \return The changing index
         */
        public int CalibrationIdx()
        {
            // Callers store this value and pass it back to IsRecalibrated later.
            return calibrationIdx;
        }
        /*!
         * \brief Sets FX index
         * 
         * \param converter The FXConverter to get the right FX market value
         * \param fixings List of FX fixing dates for the converter
         * \param valDate Model valuation date
         * \param direct A boolean coming out of the function stating if the FX converter
         * is direct or inverse in relation with the converting order of the currency codes
         */
        public virtual ModelIndex[] FXIndex(TalriTia.Trades.FXConverter converter, Date[] fixing,
            Date valDate, out bool direct)
        {
            // An out parameter must be assigned on every path. Callers must handle the null
            // returned by this default.
            direct = true;
            return null;
        }
        /*!
       * \brief Sets an array of indexes for a given FX converter, fixings, valuation date and boolean out
       * for a direct or inverse FX rate.
       * 
       * \param converter The FXConverter to get the right FX market value
       * \param fixing The current fixing of the FX rate
       * \param valDate Model valuation date
       * \param direct A boolean coming out of the function stating if the FX converter
       * is direct or inverse in relation with the converting order of the currency codes
       */
        public virtual ModelIndex FXIndex(TalriTia.Trades.FXConverter converter, Date fixing,
            Date valDate, out bool direct)
        {
            direct = true;
            return null;
        }

        /*!
         * \brief Gets an initial scaling factor to apply in LSMC regressions
         * 
         * \param curve The given curve based on the regression type
         * \param t The present time
         */
        public virtual double InitialScaling(TalriTia.Market.ZeroCurve curve, double t)
        {
            // The default scaling is the curve's discount factor P(t).
            return curve.P(t);
        }
        /*!
         * \brief Abstract virtual method to get the value of an index
         * based on a chosen model rate
         * 
         * \param index An index object to get the properties from
         * 
         * \return A double with the index value
         */
        public virtual double Index(ModelIndex index)
        {
            // The default virtuals below throw and name the model Type, so a model supports only
            // the features it overrides.
            throw new System.Exception("Index type not supported for chosen model: " + this.Type);
        }
        /*!
         * \brief Gets the short rate value given the coupon description in the payoff object
         * 
         * If the model is the default for the helper ConstantPayoff class, this method returns
         * the constant percentual value of the coupon
         * 
         * \param payoff A payoff object with the coupon description
         * \param previousRate Previous rate (assuming the coupon is a snowball)  
         * 
         * \return A double with the percentual rate aplying in a per unit notional fashion
         */
        public virtual double Rate(ModelPayoff payoff)
        {
            throw new System.Exception("Coupon type not supported for chosen model: " + this.Type);
        }

        public virtual double Snowball(ModelPayoff payoff, double previousRate)
        {
            throw new System.Exception("Coupon type not supported for chosen model: " + this.Type);
        }
        /*!
         * \brief Gets the constant value of a payoff to be discounted
         * 
         * If the model is the default for the helper ConstantPayoff class, this method returns
         * the constant value of the payoff.
         * 
         * \param payoff A payoff object with the description
         * \param t A double with the cash flow time
         * 
         * \return A double with the payoff value
         */
        public virtual double Payoff(ModelPayoff payoff)
        {
            // This one-argument overload is separate from Payoff(ModelPayoff, double);
            // ShortRateModel overrides only the two-argument form.
            throw new System.Exception("Payoff type not supported for chosen model: " + this.Type);
        }
        /*!
        * \brief Reduces PDE for a dynamic programming algorithm
        * 
        * 
        * \param newV New PDE vector
        * \param oldV Old PDE vector (initial time)
        * \param x Grid of spot values
        * \param ts Start time (previous grid time)
        * \param te End time (grid time)
        * \param scheme A pde scheme externally solved
        * \param ranIdx Random variable index to be solved in the pde (i.e. zero if more than one is present)  
        */
        public virtual void ReducePDE1F(ref double[] newV, double[] oldV, double[] x, double ts, double te,
            double detDisc, PDEScheme1F scheme, int ranIdx)
        {
            throw new System.Exception("PDE reduction not supported for chosen model: " + this.Type);
        }



        /*!
        * \brief Sets the spot grid for a pde solver 
        * 
        * \param tMax Forward time for the default normal (Bachelier) volatility
        * \param nx The number of OTM spots to be calculated
        * \param lwPercentile Lower percentile for the normal distribution to calculate the upper spot bound 
        * \param upPercentile Upper percentile for the normal distribution to calculate the lower spot bound 
        * \param dx Calculated spot step
        * 
        * \return Array of doubles with the spot grid
        */
        public virtual double[] SpotGrid(double tMax, int nx, double lwPercentile, 
            double upPercentile, out double dx)
        {
            throw new System.Exception("PDE grid creation not supported for chosen model: " + this.Type);
        }
        /*!
        * \brief Sets all cashflows to a given ModelPayoff for an exotic product
        * 
        * \param leg Current leg that defines the cash flows
        * \param cashFlows Array of cash flows to set the payoffs
        * \param valDate Calibration date
        * 
        * \return An array of ModelPayoffs, one per simulated cash flow
        */
        public ModelPayoff[] SetPayoffs(Leg leg, CashFlow[] cashFlows, Date valDate)
        {
            // The leg's indexes are shared by every unfixed cash flow. Fixed cash flows use their
            // own cf.Indexes().
            TalriTia.Trades.Index[] indexes = leg.Indexes();
            int nCF = cashFlows.Length;
            ModelPayoff[] payoffs = new ModelPayoff[nCF];
            FXConverter fxConverter = leg.CashFlowFXConverter();
            for (int j = 0; j < nCF; j++)
            {
                CashFlow cf = cashFlows[j];
                ModelPayoff payoff = null;
                double coupon;
                // A numeric Type takes precedence over FixCashFlow and is read as a percentage, so
                // "2.5" gives 0.025. Parsing uses the invariant culture's decimal separator.
                // NumericalCoupon is used as is, without dividing by 100.
                if (double.TryParse(cf.Type, NumberStyles.Float, CultureInfo.InvariantCulture, out coupon))  payoff = new ConstantPayoff(coupon/ 100.0);
                else if (cf is FixCashFlow)
                    payoff = new ConstantPayoff(((FixCashFlow)cf).NumericalCoupon());
                else
                {
                    // One model index per leg index, kept in the leg's order. A FixLeg has no
                    // indexes (null), and its fixed flows never come here.
                    int nInd = indexes.Length;
                    ModelIndex[] modelIndexes = new ModelIndex[nInd];

                    // cf.Indexes() must have at least nInd entries.
                    if (cf.IsFixed()) // assuming fixings for every cash flow index and indexation
                    {
                        for (int i = 0; i < nInd; i++)
                            modelIndexes[i] = new ConstantIndex(cf.Indexes()[i], cf.Fixing, valDate);                        
                    }
                    else
                    {
                        // SetIndex throws in this base class, so unfixed structured flows need a
                        // model that overrides it.
                        for (int i = 0; i < nInd; i++)
                            modelIndexes[i] = this.SetIndex(indexes[i], cf.Fixing, valDate);
                    }
                    // Actual ModelPayoff

                    ModelStructuredPayoff structuredPayoff = new ModelStructuredPayoff();
                    structuredPayoff.SetIndexes(modelIndexes);
                    payoff = structuredPayoff;
                }
                // Every payoff kind gets its cash flow attached after it is built.
                payoff.SetCashFlow(cf);
                payoffs[j] = payoff;
            }
            // One payoff per cash flow, in order. Empty cashFlows gives an empty array.
            return payoffs;
        }
        /*!
         * \brief Sets a ModelPayoff from a chosen swaption
         * 
         * \param swaption The swaption structure to be simulated
         * \param optionTime The present option time
         * \param valDate Model valuation date
         * 
         * \return A Model payoff object 
         */
        public virtual ModelPayoff SetSwaption(BermudanSwaption swaption, Date optionDate, Date valDate)
        {
            throw new System.Exception("Swaption pricing not supported for chosen model: " + this.Type);
        }
        /*!
         * \brief Sets an ID generic support index 
         * 
         * \param id An ID code for the index (i.e. CMS_SPREAD)
         * \param fixing The fixing of the index
         * \param valDate The valuation date of the index
         * \param stateRanks A double with the shortrate state
         * 
         * \return A ModelIndex type from teh desired id
        */
        public virtual ModelIndex SetIndex(TalriTia.Trades.Index index, Date fixing,
            Date valDate, int stateRank = 0)
        {
            throw new System.Exception(index.Type + " index not supported in chosen model: " + this.Type);
        }
        /*!
         * \brief Sets the SRV interval grid at hand
         * 
         * \param tGrid Array of grid times
         * \param isSubModel Boolean stating if model rates are part of a subModel or not.
         */
        public virtual void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            throw new System.Exception("Time grid setting not supported for chosen model: " + this.Type);
        }
        /*!
         * \brief Builds (simulates) the Monte-Carlo path at hand.
         * 
         * \param uniforms Uncorrelated uniform random numbers, or alternatively Brownian incrementes.
         * 
         */
        public virtual void BuildMonteCarloPath(Double[] uniforms)
        {
            throw new System.Exception("Monte-Carlo simulation not supported for chosen model: " + this.Type);
        }
        /*!
         * \brief Sets the MCEngine for the short range variable simulation
         *
         * \param simulation The Monte-Carlo engine
         * 
         */
        public virtual void SetMonteCarloSimulation(MCEngine simulation)
        {
            throw new System.Exception("Monte-Carlo simulation not supported for chosen model: " + this.Type);
        }

        /*!
         * \brief Gets the value of a pure deterministic savings account 
         * based on zero deterministic rates and a given t.
         * 
         * \param t Simulation time
         * 
         * \return A double with the K(t) value in natural notional units
         */
        public virtual double Numeraire(Double t)
        {
            throw new System.Exception("Monte-Carlo simulation not supported for chosen model: " + this.Type);
        }
        /*!
         * \brief Returns the number of stochastics random variables 
         * 
         * \return An integer with the number of factors
         */
        public virtual int NumberFactors()
        {
            throw new System.Exception("Number of factors not supported for chosen model: " + this.Type);
        }
        /*!
         * \brief Gets an array of arrays of explanatory variables for a given 
         * simulation time. 
         * 
         * uses NumberFactors() routine to get this dimension.
         * The first dimension is indexes by monte carlo number and "set" and the second by
         * the number of factors:
         * 
         * Example: 
         * 
         * Return:[nScenariosLSMC][NumberFactors()] = ExplanatoryVariables(t)
         * 
         * \param t Simulation time
         * 
         * \return An array of explanatory variables
         */
        public virtual double[] ExplanatoryVariables(double t)
        {
            throw new System.Exception("Least-Square Monte-Carlo simulation not supported for chosen model: " 
                + this.Type);
        }

        /*!
         * \brief Sets a 1-d array of explanatory variables for a given set and call (both indexed by 0).
         * 
         * \param monIdx Monte-Carlo set id
         * \param mcIdx Monte-Carlo call id
         * \param t Simulation time
         * \param expVar Explanatory array to be modified
         */
        public virtual void ExplanatoryVariables(int monIdx, int mcIdx, double t, double[][][] expVar)
        {
            throw new System.Exception("Least-Square Monte-Carlo simulation not supported for chosen model: "
                + this.Type);
        }
        /*!
         * \brief Sets the explanatory variable array for a given Monte-Carlo simulation
         * 
         * Returns a 3-d array of size [nCalls][nLSMC][NumberFactors()]
         * 
         * \param nCalls Number of stopping times
         * \param nLSMC Number of Monte-Carlo sets (for non-correlation)
         * 
         * \return The 3-d explanatory variables array
         */
        public virtual double[][][] SetExplanatoryVariables(int nCalls, int nLSMC)
        {
            // Shape [nCalls][nLSMC][NumberFactors()]. NumberFactors throws here, so derived models
            // must override it.
            return new double[nCalls][][].Set(new double[nLSMC][].SetSize(NumberFactors()));
        }
        /*!
         * \brief Gets the reduced bank account given a simulated time
         * 
         * \param t Simulation time
         * 
         * \return The reduced B(t)
         */
        public virtual double ReducedBankAccount(Double t)
        {
            throw new System.Exception("Least-Square Monte-Carlo simulation not supported for chosen model: "
                + this.Type);
        }
        /*!
         * \brief Abstract gets the value of a constant payoff in natural notional units 
         * 
         * \param cashFlow Constant payoff
         * \param t Simulation time
         * 
         * \return A double with the value of the payoff
         */
        public virtual double Payoff(ModelPayoff cashFlow, double t)
        {
            // ShortRateModel overrides this with cashFlow.MCPayoff on the reduced rate at t.
            throw new System.Exception("Swaption payoff calculation not defined for chosen model: "
                + this.Type);
        }
        /*!
         * \brief Publishes a xml document with a particular structure in which all calibration results
         * are reported, in a user customized format.
         * 
         * \param xmlFile The xml document to be created to report the calibration results
         *  
         */
        public virtual void PublishCalibrationReport(string xmlFile)
        {
            throw new System.Exception("Calibration report not supported for chosen model: "
                + this.Type);
        }

        public void SetCalculateAll(bool calculateAll_)
        {
            calculateAll = calculateAll_;
        }

        public virtual AnalyticCalculator AnalyticCalculator()
        {
            // A new calculator is returned on each call.
            return new AnalyticCalculator();
        }

        #region Convenient Methods

        public void ResetCalibration()
        {
            // After a reset, IsRecalibrated returns true for every idx except -1.
            calibrationIdx = -1;
        }

        #endregion
    }
}
