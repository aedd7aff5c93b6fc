using System;
using TalriTia.Market;

namespace TalriTia.Valuation
{
    /*!
     * \class SR1FCalibration
     * 
     * Class for calibration of 1-factor short-range models over a market of swaptions
     * 
     */
    public class SR1FCalibration
    {
        protected SRCalibrationConfiguration config;                    /*! Calibration configurations */
        protected VolatilityCube swaptionCube;                          /*! The calibration swaption data cube */

        /// <summary>
        /// The fitted arrays are parallel: entry i of each describes the same expiry. Each inner
        /// array holds exactly one instrument, because SetFittedInstruments only ever adds
        /// one-element arrays.
        /// </summary>
        protected double[][] fittedPrices;                              /*! Matrix of all fitted prices */
        protected double[][] fittedStrikes;                             /*! Matrix of all fitted swap rates */
        protected double[][] fittedVols;                                /*! Matrix of all fitted normal black volatilities */
        protected double[] fittedAnnuities;                             /*! Vector of all fitted annuities */
        protected Date[][] fittedMaturities;                            /*! Matrix of all fitted maturities */
        protected Date[] fittedExpiries;                                /*! Vector of all fitted expiries */

        protected string calibrationType;                               /*! Calibration type: swaption or future */

        /*!
         * \brief Constructor
         * 
         * \param swaptionCube_ Swaption volatility cube
         * \param config_ Calibration configurations
         */
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="swaptionCube_">Swaption volatility cube</param>
        /// <param name="config_">Calibration configurations</param>
        public SR1FCalibration(VolatilityCube swaptionCube_, SRCalibrationConfiguration config_)
        {
            config = config_;
            swaptionCube = swaptionCube_;
            // Only the instrument type is kept here. The swaption projection type is read from
            // config again on each SetFittedInstruments call.
            calibrationType = config.CalibrationInstrumentType;
        }

        /*!
         * \brief Set the instruments used in the calibration, based on the number of expiry slices and
         * the projection type (TARGETDATE or COTERMINAL)
         * 
         * \param mktDate Calibration Date
         * \param tList A list of expiry dates in year fractions
         */
        /// <summary>
        /// Set the instruments used in the calibration, based on the number of expiry slices and
        /// the projection type (TARGETDATE or COTERMINAL)
        /// </summary>
        /// <param name="mktDate">Calibration Date</param>
        /// <param name="tList">A list of expiry dates in year fractions</param>
        protected void SetFittedInstruments(Date mktDate, System.Collections.Generic.List<double> tList)
        {
            // At most one swaption is fitted per cube expiry. Expiries that do not qualify are
            // skipped, so the fitted arrays can be shorter than the cube's expiry list, or empty.
            Date[] swaptionExpiries = swaptionCube.Expiries();
            int nExp = swaptionExpiries.Length;
            // ToUpper makes the match case-insensitive. A null type throws here. Any value other
            // than TARGETDATE or COTERMINAL throws before tList or the fitted arrays are touched.
            string calibrationType = config.SwaptionCalibrationType.ToUpper();
            ModelDayCounter dayCounter = new ModelDayCounter();

            System.Collections.Generic.List<Date> expiries = new System.Collections.Generic.List<Date>();
            System.Collections.Generic.List<double> annuities = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<Date[]> maturities = new System.Collections.Generic.List<Date[]>();
            System.Collections.Generic.List<double[]> prices = new System.Collections.Generic.List<double[]>();
            System.Collections.Generic.List<double[]> strikes = new System.Collections.Generic.List<double[]>();
            System.Collections.Generic.List<double[]> vols = new System.Collections.Generic.List<double[]>();

            // TARGETDATE: every swaption ends on one fixed date parsed from config.TradeDate. Only
            // expiries strictly before it are kept.
            if (calibrationType == "TARGETDATE")
            {
                Date targetDate = new Date(config.TradeDate);
                for (int i = 0; i < nExp; i++)
                {
                    Date expiry = swaptionExpiries[i];
                    if (expiry < targetDate)
                    {
                        Date[] maturity = new Date[1] { targetDate };
                        // The strike is the forward swap rate, so each fitted instrument is an
                        // at-the-money payer swaption.
                        double strike = swaptionCube.ForwardSwapRate(expiry, targetDate);
                        double std;
                        double price = swaptionCube.ForwardBlackPrice(mktDate, expiry, targetDate, (object)strike, "PAYER", out std);
                        double annuity = swaptionCube.ForwardAnnuity(expiry, targetDate);

                        expiries.Add(expiry);
                        annuities.Add(annuity);
                        maturities.Add(maturity);
                        prices.Add(new double[1] { price });
                        strikes.Add(new double[1] { strike });
                        vols.Add(new double[1] { std });
                        // tList is appended to, never cleared. Pass an empty list so that tList[i]
                        // stays aligned with fittedExpiries[i].
                        tList.Add(dayCounter.YearFraction(mktDate, expiry));
                    }
                }
            }
            else if (calibrationType == "COTERMINAL")
            {
                SwapScheduler scheduler = swaptionCube.Scheduler();
                // COTERMINAL: the common end date is mktDate advanced by config.CoTerminal through
                // the cube's swap scheduler.
                Date coTerminalDate = scheduler.Maturity(mktDate, config.CoTerminal);

                for (int i = 0; i < nExp; i++)
                {
                    Date expiry = swaptionExpiries[i];
                    Date maturity = null;
                    bool isAssigned = false;

                    // The tenor end dates are taken as ascending: the first entry is the shortest,
                    // Back is the longest, and UpperBound searches them in order.
                    Date[] tenorDates = swaptionCube.TenorDates(i);
                    // If the co-terminal date falls on or before the shortest tenor, that tenor is
                    // used only when it ends within 6M after the co-terminal date. Otherwise this
                    // expiry is skipped.
                    if (coTerminalDate <= tenorDates[0])
                    {
                        // The 6M window is rolled with the scheduler's calendar and its BSD
                        // convention, not by plain date arithmetic.
                        Date coTerminalPlus6M = scheduler.Calendar().Advance(coTerminalDate, new Period("6M"), scheduler.BSD());
                        if (tenorDates[0] <= coTerminalPlus6M)
                        {
                            isAssigned = true;
                            maturity = tenorDates[0];
                        }
                    }
                    else if (coTerminalDate >= ArrayExtension.Back<Date>(tenorDates))
                    {
                        // If the co-terminal date is beyond the longest tenor, the maturity is
                        // clamped to the longest tenor.
                        isAssigned = true;
                        maturity = ArrayExtension.Back<Date>(tenorDates);
                    }
                    else
                    {
                        // Picks the last tenor date before the co-terminal date. For tenors ending
                        // at 2y, 5y and 10y with a 7y co-terminal, UpperBound gives 2, so 5y is
                        // used. The first branch guarantees the index is at least 0.
                        isAssigned = true;
                        maturity = tenorDates[ArrayExtension.UpperBound<Date>(tenorDates, coTerminalDate) - 1];
                    }

                    // isAssigned is false only when the 6M window check fails.
                    if (isAssigned)
                    {
                        double strike = swaptionCube.ForwardSwapRate(expiry, maturity);
                        double std;
                        double price = swaptionCube.ForwardBlackPrice(mktDate, expiry, maturity, (object)strike, "PAYER", out std);
                        double annuity = swaptionCube.ForwardAnnuity(expiry, maturity);

                        expiries.Add(expiry);
                        annuities.Add(annuity);
                        maturities.Add(new Date[1] { maturity });
                        prices.Add(new double[1] { price });
                        strikes.Add(new double[1] { strike });
                        vols.Add(new double[1] { std });
                        tList.Add(dayCounter.YearFraction(mktDate, expiry));
                    }
                }
            }
            else
            {
                throw new Exception("Invalid calibration type: " + calibrationType);
            }

            // The fitted fields are replaced only after every expiry succeeds. If a cube call
            // throws mid-loop, the old arrays stay in place but tList may already hold some new
            // entries.
            fittedExpiries = expiries.ToArray();
            fittedAnnuities = annuities.ToArray();
            fittedMaturities = maturities.ToArray();
            fittedPrices = prices.ToArray();
            fittedStrikes = strikes.ToArray();
            fittedVols = vols.ToArray();
        }
    }
}
