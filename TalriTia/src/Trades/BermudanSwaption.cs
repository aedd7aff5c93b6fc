/*
 * Holds a Bermudan swaption trade. Set resolves its CMS index and discount curve from the database
 * and chooses a PDE or Monte Carlo calculator from the trade's model and method types.
 * CalculateOnly hands the trade to that calculator and keeps its report, and SetMarketData and
 * Calibrate extend the base steps to the index.
 */
using TalriTia.Market;
using TalriTia.Valuation;
using System;

namespace TalriTia.Trades
{
    public class BermudanSwaption : Trade
    {
        public Date Expiry { get; set; }

        public string Side { get; set; }

        public string OptionType { get; set; }

        public double Strike { get; set; }

        public string TradeDiscCurveID { get; set; }

        public string IndexID { get; set; }

        public string SettlementType { get; set; }

        /// <summary>
        /// Each entry gives a monitoring date, redemption date, rebate and Include flag; the
        /// calculators skip entries not flagged Include or whose redemption is not after the
        /// pricing date.
        /// </summary>
        public BermudanMonitoring[] BermudanSchedule { get; set; }

        private BermudanSwaptionCalculator calculator;

        private CMSIndex index;

        private bool outputBoundaries;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            index = (CMSIndex)IndexFactory.Get(IndexID, db, unique);
            discCurve = Market.YieldCurveFactory.Get(TradeDiscCurveID, db, unique);
            // SetCalculator reads model.Type and method.Type and comes last, after base.Set.
            // CalculateOnly needs Set to have run first, since calculator is otherwise null.
            calculator = SetCalculator();
        }

        protected override void SetAcceptableMethodsAndModels()
        {
            this.tradeType = "Bermudan swaption";
            this.MonteCarloModels = new string[] { "HullWhite", "CIR" };
            this.PDEModels = new string[] { "HullWhite" };
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            index.SetMarketData(date, db);
        }

        protected override void CalculateOnly(Date pricingDate, Date settlDate)
        {
            calculator.Calculate(this, pricingDate, settlDate);
            pricingReport = calculator.PricingReport();
        }

        protected override void Calibrate(Date date)
        {
            base.Calibrate(date);
            index.Calibrate(date);
        }

        /// <summary>
        /// Maps PDE1F to BermudanSwaptionPDE and MonteCarlo to BermudanSwaptionMC when
        /// ModelIsSupported accepts the model for that method's list; every other combination
        /// throws NotImplementedException.
        /// </summary>
        private BermudanSwaptionCalculator SetCalculator()
        {
            string modelKey = model.Type;
            string methodKey = method.Type;
            string methodError = methodKey + " not supported for " + tradeType;
            string priceError = modelKey + " model  in " + methodError;

            if (methodKey == "PDE1F")
            {
                if (ModelIsSupported(modelKey, PDEModels))
                    return new BermudanSwaptionPDE();

                throw new NotImplementedException(priceError);
            }
            else if (methodKey == "MonteCarlo")
            {
                if (ModelIsSupported(modelKey, MonteCarloModels))
                    return new BermudanSwaptionMC();

                throw new NotImplementedException(priceError);
            }
            else
            {
                throw new NotImplementedException(methodError);
            }
        }

        public CMSIndex Index()
        {
            return index;
        }

        /// <summary>
        /// Defaults to false; when true the calculators also fill exercise boundaries in the
        /// report.
        /// </summary>
        public void SetOutputBoundaries(bool outputOrNot)
        {
            outputBoundaries = outputOrNot;
        }

        public bool GetOutputBoundaries()
        {
            return outputBoundaries;
        }
    }
}
