/*
 * Yield curve whose pillars come straight from zero-rate quotes. On calibration, each quote's
 * shifted rate becomes a discount factor at its maturity, and the pillars go to
 * PillarZeroCurveFactory with the configured InterpolationType.
 */
namespace TalriTia.Market
{
    public class ZeroRateCurve : YieldCurve
    {
        public override void Calibrate(Date curveDate)
        {
            // Nothing is rebuilt and calibrationIdx stays the same unless some quote has changed
            // since the last calibration.
            if(NeedsCalibration(curveDate))
            {
                for (int i = 0; i < numberQuotes; i++)
                {
                    // previousQuote is refreshed first so it holds the values the new curve is
                    // built from.
                    previousQuote[i] = quoteList[i].GetCurrentValue();
                }
                GetPillars(quoteList, previousQuote, shift, curveDate, InterpolationType, out pillarDates, out pillarDiscounts);
                zeroCurve = PillarZeroCurveFactory.Get(pillarDates, pillarDiscounts, curveDate, InterpolationType);
                calibrationIdx++;
            }
        }

        private void GetPillars(Quotes.InterestRateQuote[] mktQuote, double[] originalQuote, double[] shift, Date curveDate,
                                string interpolationType, out Date[] quoteDate, out double[] df)
        {
            int n = mktQuote.Length;
            if(originalQuote.Length != n || shift.Length != n)
            {
                throw new System.Exception("Invalid sizes in zero-rate curve pillars");
            }
            double[] quote = new double[n];
            df = new double[n];
            quoteDate = new Date[n];
            DayCounter modelDayCount = new ModelDayCounter();
            for(int i = 0; i < n; i++)
            {
                string type = mktQuote[i].Type;
                quote[i] = originalQuote[i] + shift[i];
                // Every quote must be a ZeroRate; any other type throws, and no curve is built.
                if(type == "ZeroRate")
                {
                    quoteDate[i] = (mktQuote[i] as Quotes.ZeroRate).Maturity;
                    // For example, quote 0.02 plus shift 0.0005 over 2 years gives exp(-0.041),
                    // about 0.9598.
                    df[i] = System.Math.Exp(-quote[i] * modelDayCount.YearFraction(curveDate, quoteDate[i]));
                }
                else
                {
                    throw new System.Exception("Invalid quote type in zero-rate curve pillars");
                }
            }
        }

    }

}
