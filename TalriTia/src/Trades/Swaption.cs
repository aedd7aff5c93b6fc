/*REMARKS:
 *A Swaption is a derivative on top of a swap. More precisely, it gives the owner
 * the right to either enter into seller or buyer of a recently initialised swap, after a determined date.
 * The Notional, Coupon, Index and Schedule are specified in the attached swap.
 */

using System;
using TalriTia.Valuation;
using TalriTia.Market;
using TalriTia.ClosedForms;

namespace TalriTia.Trades
{
    /// <summary>
    /// Option on a CMS index. Notional and strike come from the option fields; the underlying swap
    /// terms come from the index loaded in Set.
    /// </summary>
    public class Swaption : Option
    {
        public string IndexID { get; set; }
        public string SettlementType { get; set; }

        private CMSIndex index;

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // Only "PAYER" gives a call, in any letter case. Every other OptionType value is
            // priced as a receiver.
            isCall = (OptionType.ToUpper() == "PAYER"); // a Payer Swaption gives the right to buy a fixed leg, which implies receiving the CMS indexed leg.
            discCurve = db.DiscountCurve(Currency, cpty);
            index = (CMSIndex)IndexFactory.Get(IndexID, db, unique);
            calculator = SetCalculator();
        }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Swaption";
            AnalyticModels = new string[] { "BlackSwaption" };
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            index.SetMarketData(date, db);
        }

        protected override void Calibrate(Date date)
        {
            base.Calibrate(date);
            index.Calibrate(date);
        }

        /// <summary>
        /// PDE1F and MonteCarlo always throw. ModelIsSupported runs there only as a check and its
        /// result is ignored. Analytic returns a calculator only for a model listed in
        /// AnalyticModels.
        /// </summary>
        private OptionCalculator SetCalculator()
        {
            string modelType = model.Type;
            string methodType = method.Type;

            string typeMsg = methodType + " not supported for " + tradeType;
            string combMsg = modelType + " model  in " + typeMsg;

            if (methodType == "PDE1F")
            {
                ModelIsSupported(modelType, PDEModels);
                throw new NotImplementedException(combMsg);
            }
            else if (methodType == "MonteCarlo")
            {
                ModelIsSupported(modelType, MonteCarloModels);
                throw new NotImplementedException(combMsg);
            }
            else if (methodType == "Analytic")
            {
                if (ModelIsSupported(modelType, AnalyticModels)) { return new AnalyticSwaptionCalculator(); }
                throw new NotImplementedException(combMsg);
            }
            else { throw new NotImplementedException(typeMsg); }
        }

        public CMSIndex Index() { return index; }
    }

    public class SwaptionPricingReport : OptionPricingReport
    {
        public double Premium { get; set; }
        public double ForwardPremium { get; set; } // in practice it's the same as Premium, since we assume deterministic discount factors.
        public double ForwardAnnuity { get; set; }
    }

    public class AnalyticSwaptionCalculator : OptionCalculator
    {
        public override void Calculate(Option option, Date valDate, Date mktDate)
        {
            Date settleDate = option.Expiry;
            // Strike is stored in percent, so 2.5 becomes 0.025.
            double strike = option.Strike / 100;
            double tradeSide = option.TradeSide();
            bool isCall = option.IsCall();
            CMSIndex index = ((Swaption)option).Index();

            double fwdPrice = ((ISwaptionModel)option.Model()).SwaptionForwardPrice(index, valDate, settleDate, strike, isCall);
            // The forward price is discounted to Expiry on the trade's curve.
            double price = option.DiscountCurve().P(settleDate) * fwdPrice;
            double Notional = option.Notional;

            SwaptionPricingReport report = new SwaptionPricingReport();
            report.PV = tradeSide * price * Notional;

            if (option.GetCalculateAll())
            {
                double fwdRate = index.Forward(settleDate);
                double fwdAnnuity = index.Annuity(settleDate);
                double settleDF = index.DiscountCurve().P(settleDate);
                // Annuity over the settlement discount factor is the forward annuity. Dividing by
                // it turns the premium into a per-unit Black price, e.g. 0.0045 / 4.5 = 0.001.
                double dimensionlessDV01 = fwdAnnuity / settleDF; // this makes '1' == 100. We could also divide by Notional here.
                ModelDayCounter dayCount = new ModelDayCounter();
                double timeToMaturity = dayCount.YearFraction(valDate, settleDate);
                double impliedVol = BlackFormula.ImpliedVolatility(fwdPrice / dimensionlessDV01, fwdRate, strike, timeToMaturity, isCall, 0.0, 10, 1000000, 0.0000001);

                // Rate and volatility are reported in percent, e.g. 0.03 becomes 3.
                report.ForwardRate = fwdRate * 100;
                report.ImpliedVolatility = impliedVol * 100;
                // Premium carries the trade side, but ForwardPremium does not.
                report.Premium = tradeSide * price * 100; // this makes '1' == 100.
                report.ForwardPremium = fwdPrice * 100; // this makes '1' == 100.
                report.ForwardAnnuity = dimensionlessDV01;
            }

            pricingReport = report;
        }
    }
}
