/*
 * Sets up an FX option trade. Set resolves the discount curve from the trade currency and
 * counterparty, derives call or put, picks the analytic calculator and looks up the FX index for
 * the currency pair. An index ID of UNITSPOT leaves fxIndex null, and SetMarketData and Calibrate
 * then skip it.
 */
using TalriTia.Market;
using TalriTia.Valuation;
using System;

namespace TalriTia.Trades
{
    public class FXOption : Option
    {
        private SpotFXIndex fxIndex;

        public string StrikeCurrency { get; set; }

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            discCurve = db.DiscountCurve(this.Currency, cpty);
            // Any value other than CALL, in any case, makes the option a put.
            isCall = OptionType.ToUpper() == "CALL" ? true : false;
            // The calculator reads FXIndex only when pricing, so it may be chosen before fxIndex
            // is resolved.
            calculator = SetCalculator();
            string indexID = db.GetFXID(this.Currency, this.StrikeCurrency);

            fxIndex = null;
            if (indexID != "UNITSPOT")
                fxIndex = (SpotFXIndex)IndexFactory.Get(indexID, db, unique);
        }

        protected override void SetAcceptableMethodsAndModels()
        {
            this.tradeType = "FX Option";
            this.AnalyticModels = new string[] { "BlackSurface" };
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            if (fxIndex != null)
                fxIndex.SetMarketData(date, db);
        }

        protected override void Calibrate(Date date)
        {
            base.Calibrate(date);
            if (fxIndex != null)
                fxIndex.Calibrate(date);
        }

        /// <summary>
        /// Only Analytic with BlackSurface returns a calculator; PDE1F and MonteCarlo end by
        /// throwing NotImplementedException whatever the model.
        /// </summary>
        private OptionCalculator SetCalculator()
        {
            string modelKey = model.Type;
            string methodKey = method.Type;
            string methodError = methodKey + " not supported for " + tradeType;
            string priceError = modelKey + " model  in " + methodError;

            if (methodKey == "PDE1F")
            {
                ModelIsSupported(modelKey, PDEModels);
                throw new NotImplementedException(priceError);
            }
            else if (methodKey == "MonteCarlo")
            {
                ModelIsSupported(modelKey, MonteCarloModels);
                throw new NotImplementedException(priceError);
            }
            else if (methodKey == "Analytic")
            {
                if (ModelIsSupported(modelKey, AnalyticModels))
                    return new AnalyticFXOptionCalculator();

                throw new NotImplementedException(priceError);          
            }
            else
            {
                throw new NotImplementedException(methodError);
            }
        }

        /// <summary>
        /// Null when the currency pair resolves to UNITSPOT.
        /// </summary>
        public SpotFXIndex FXIndex()
        {
            return fxIndex;
        }
    }
}
