using System;

using TalriTia.Maths.Solvers;
using TalriTia.Market.Quotes;

namespace TalriTia.Market
{
    /// <summary>
    /// Defines the hazard rate termstructure for a credit calibration sycicle.
    /// Supports calibration to CDS quotes only.
    /// </summary>
    public class CreditCurve : NumericalYieldCurve
    {
        private YieldCurve discCurve;
        private int discCurveIdx;
        private double[] quote;

        public string DiscCurveID { get; set; }

        /// <summary>
        /// Sets up the credit curve. Also constructs disc curve.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="unique"></param>
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            discCurve = YieldCurveFactory.Get(DiscCurveID, db, unique);
        }

        /// <summary>
        /// resets the calibration counter. Also resets the disc curve calibration counter.
        /// </summary>
        public override void ResetCalibration()
        {
            base.ResetCalibration();
            discCurveIdx = -1;
        }

        /// <summary>
        /// Passes market data objects to subcomponents (disc curve and quote).
        /// </summary>
        /// <param name="date"></param>
        /// <param name="db"></param>
        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            discCurve.SetMarketData(date, db);
        }

        /// <summary>
        /// Check if curve should be calibrated. 
        /// Also triggers calibration of sub curves. 
        /// If subcurve recalibrates, this curve must also recalibrate.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        protected override bool NeedsCalibration(Date date)
        {
            bool needCalibration = base.NeedsCalibration(date);

            discCurve.Calibrate(date);
            bool discUpdate = discCurve.IsRecalibrated(discCurveIdx);
            discCurveIdx = discCurve.CalibrationIdx();

            return needCalibration || discUpdate;
        }

        /// <summary>
        /// Calls for calibration if neccesary.
        /// </summary>
        /// <param name="date"></param>
        public override void Calibrate(Date date)
        {
            if (NeedsCalibration(date))
            {
                for (int idx = 0; idx < numberQuotes; ++idx)
                {
                    if (quoteList[idx].Type == "Upfront" || quoteList[idx].Type == "CreditSpread")
                        previousQuote[idx] = quoteList[idx].GetCurrentValue();
                    else 
                        throw new Exception("CDS calibration does not recognize quote type for quote[" + idx.ToString() + "]!");
                }

                Bootstrap(quoteList, previousQuote, shift, date, MaxIter, Accuracy, InterpolationType,
                          out pillarDates, out pillarDiscounts);

                zeroCurve = PillarZeroCurveFactory.Get(pillarDates, pillarDiscounts, date, InterpolationType);
                calibrationIdx++;
            }
        }

        /// <summary>
        /// CDS bootstrap.
        /// </summary>
        /// <param name="mktQuote"></param>
        /// <param name="originalQuote"></param>
        /// <param name="shift"></param>
        /// <param name="curveDate"></param>
        /// <param name="maxIter"></param>
        /// <param name="accuracy"></param>
        /// <param name="interpolationType"></param>
        /// <param name="quoteDate"></param>
        /// <param name="df"></param>
        private void Bootstrap(InterestRateQuote[] mktQuote, double[] originalQuote, double[] shift, Date curveDate,
              int maxIter, double accuracy, string interpolationType,
              out Date[] quoteDate, out double[] df)
        {
            if (originalQuote.Length != numberQuotes || shift.Length != numberQuotes)
                throw new Exception("Invalid sizes in Credit bootstrap");
            
            quote = new double[numberQuotes];
            quoteDate = new Date[numberQuotes];
            for (int qq = 0; qq < numberQuotes; ++qq)
            {
                quote[qq] = originalQuote[qq] + shift[qq];
                quoteDate[qq] = ((CreditQuote)mktQuote[qq]).Maturity(curveDate); 
            }
            df = new double[numberQuotes];
            ModelDayCounter mdc = new ModelDayCounter();

            // initial value of zero-rates
            for (int qq = 0; qq < numberQuotes; ++qq)
                df[qq] = 0.01;

            zeroCurve = PillarZeroCurveFactory.Get(quoteDate, df, curveDate, interpolationType);

            CDSIterativeSolve(curveDate);
        }

        /// <summary>
        /// Iterates to finds hazard rates s.t. PV of quote is 0.
        /// </summary>
        /// <param name="curveDate"></param>
        private void CDSIterativeSolve(Date curveDate)
        {
            int[] QuoteIterationSummary = new int[numberQuotes];
            for (int qq = 0; qq < numberQuotes; ++qq) {
                string expiry = quoteList[qq].Expiry();

                double LowBound = 1E-15; // We have restricted the solution to be positive!
                double UppBound = 1.0; // Reformulate rate to decimal value

                CDSFunction calc = new CDSFunction((CreditQuote)quoteList[qq], quote[qq], curveDate, discCurve, this);

                double zeroRate = -1; // Solution from Brent;
                try {
                    ZBrent solver = new ZBrent(LowBound, UppBound, MaxIter, Accuracy);
                    double func = calc.GetQuotePV();
                    zeroRate = solver.Solve(calc, func);
                    QuoteIterationSummary[qq] = solver.NumberIterations();
                } catch (Exception ex) {
                    string mStr = "CDS calibration at " + expiry + " could not find a solution";
                    mStr += "\n" + ex.Message;
                    throw new Exception(mStr);
                }
                pillarDiscounts[qq] = zeroRate;
                zeroCurve.SetPillars(pillarDates, pillarDiscounts);
            }
        }
        /// <summary>
        /// Sets value of zero CDS curve. 
        /// </summary>
        /// <param name="newZeroCurve">new zero rate term structure object</param>
        public void SetZeroCurve(PillarZeroCurve newZeroCurve)
        {
            zeroCurve = newZeroCurve;
        }
    }
}
