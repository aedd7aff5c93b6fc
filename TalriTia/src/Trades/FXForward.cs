/*
 * Represents a single FX forward trade. Set loads the trade-currency discount curve, chooses a
 * calculator from the configured model and method, and loads the FX index linking the trade and
 * strike currencies. Pricing hands the trade to that calculator and keeps its report. Market data
 * and calibration reach the FX index only when one was loaded.
 */
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Maths;

namespace TalriTia.Trades
{
    public class FXForward : Trade
    {
        private FXForwardCalculator calculator;
        private SpotFXIndex fxIndex;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            discCurve = db.DiscountCurve(this.Currency, cpty);

            // CalculateOnly uses the calculator created here, so Set must run before any pricing.
            calculator = SetCalculator();

            string fxID = db.GetFXID(this.Currency, this.StrikeCurrency);
            fxIndex = null;
            // For "UNITSPOT" no index is loaded and fxIndex stays null, which the analytic
            // calculator reads as a forward of 1.0.
            if (fxID != "UNITSPOT")
            {
                fxIndex = (SpotFXIndex)IndexFactory.Get(fxID, db, unique);
            }
        }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "FX Forward";

            AnalyticModels = new string[] { "Null" };
        }

        #region MarketData

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);

            if (fxIndex != null)
            {
                fxIndex.SetMarketData(date, db);
            }
        }

        #endregion

        #region Pricing

        protected override void CalculateOnly(Date pricingDate, Date settlDate)
        {
            calculator.Calculate(this, pricingDate, settlDate);
            // The report is stored so that later reads see the result of the latest calculation.
            pricingReport = calculator.PricingReport();
        }

        #endregion

        #region Components

        protected override void Calibrate(Date date)
        {
            base.Calibrate(date);
            if (fxIndex != null)
            {
                fxIndex.Calibrate(date);
            }
        }

        private FXForwardCalculator SetCalculator()
        {
            string modelType = model.Type;
            string pricingType = method.Type;
            string tradeType = "FX Forward";

            string errorLocation = pricingType + " not supported for " + tradeType;
            string errorMessage = modelType + " model  in " + errorLocation;

            // Only the analytic method can return a calculator. The PDE and Monte Carlo branches
            // call ModelIsSupported, discard its result, and always throw NotImplementedException.
            if (pricingType == "PDE1F")
            {
                ModelIsSupported(modelType, PDEModels);
                throw new System.NotImplementedException(errorMessage);
            }
            else if (pricingType == "MonteCarlo")
            {
                ModelIsSupported(modelType, MonteCarloModels);
                throw new System.NotImplementedException(errorMessage);
            }
            else if (pricingType == "Analytic")
            {
                if (ModelIsSupported(modelType, AnalyticModels))
                {
                    return new AnalyticFXForwardCalculator();
                }
                else
                {
                    throw new System.NotImplementedException(errorMessage);
                }
            }
            // This line is reached only for an unknown pricing type, and the message then omits
            // the model name.
            throw new System.NotImplementedException(errorLocation);
        }

        public SpotFXIndex FXIndex()
        {
            return fxIndex;
        }

        #endregion

        #region Properties

        public string Side { get; set; }

        public string StrikeCurrency { get; set; }

        public double StrikeCurrencyAmount { get; set; }

        public bool NonDeliverable { get; set; }

        #endregion
    }
}
