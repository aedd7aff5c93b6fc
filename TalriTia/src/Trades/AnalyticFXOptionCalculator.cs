/*
 * Prices a European FX option with the Black formula on the forward to maturity. Volatility comes
 * from the model's surface, looked up at the expiry year fraction and the strike-to-forward ratio,
 * and the result is stored in an FXOptionPricingReport.
 */
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Valuation;
using System;

namespace TalriTia.Trades
{
    public class AnalyticFXOptionCalculator : OptionCalculator
    {
        public override void Calculate(Option option, Date pricingDate, Date settlDate)
        { 
            Date expiryDate = option.Expiry;
            Date maturityDate = option.Maturity;
            double tradeSide = option.TradeSide();
            // The cast throws InvalidCastException for any other Option type, and the model must
            // likewise implement IVolatilitySurfaceModel.
            FXOption fxOption = (FXOption)option;
            YieldCurve riskFreeRateCurve = fxOption.DiscountCurve();
            SpotFXIndex fx = fxOption.FXIndex();
            double fxPremiumSettl = fx.Forward(settlDate, false);
            double fxForwardMaturity = fx.Forward(maturityDate, false);
            DayCounter volTimeStructure = new ModelDayCounter();
            double expiry = volTimeStructure.YearFraction(pricingDate, expiryDate);
            double strike = option.Strike;
            double logMoneyness = strike / fxForwardMaturity;
            double fxVol = ((IVolatilitySurfaceModel)(option.Model())).VolatilitySurface().Volatility(expiry, logMoneyness);
            // Vol is annual, so it is scaled by the square root of the year fraction; for example
            // 0.10 over 0.25 years gives 0.05.
            double totalVol = fxVol * Math.Sqrt(expiry);
            double undPrem = BlackFormula.Price(fxForwardMaturity, strike, totalVol, option.IsCall());
            // The undiscounted Black price is discounted from maturity back to settlement and
            // divided by the forward, giving a premium per unit of forward.
            double pv = riskFreeRateCurve.P(maturityDate) / riskFreeRateCurve.P(settlDate) * undPrem / fxForwardMaturity;
            double premLhsCcy = pv * fxPremiumSettl / strike;

            // Populate pricing report and exit
            FXOptionPricingReport report = new FXOptionPricingReport();
            report.PV = pv * option.Notional * tradeSide;

            if (option.GetCalculateAll())
            {
                report.ForwardRate = fxForwardMaturity;
                report.ImpliedVolatility = fxVol * 100.0;
                report.TradeCurrencyPremium = pv * 100.0;
                report.StrikeCurrencyPremium = premLhsCcy * 100.0;
            }

            this.pricingReport = report;
        }
    }
}
