using System;
using System.Linq;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Risk;
using TalriTia.Risk.Scenarios;
using TalriTia.Risk.VaR;
using TalriTia.Trades;
using TalriTia.Valuation;
using Xunit;

namespace TalriTia.Tests
{
    [Collection("Pricing market")]
    public class RiskTests
    {
        readonly PricingMarket m;
        readonly Date today;

        public RiskTests(PricingMarket market)
        {
            m = market;
            today = market.Today;
        }

        // An AUD portfolio of the sample 5Y swap and a 1Y NZD/AUD forward, under a 1bp bump
        // of the 5Y swap quote, a 1bp shift of the NZD curve and a 0.01 rise of the spot. Each
        // scenario moves only the trade that depends on it, by its hand value, and every quote is
        // back to its market value afterwards.
        [Fact]
        public void SensitivitiesGiveBaseAndOneReportPerScenarioThenRestoreQuotes()
        {
            Date end = new Date("01/03/2022");
            TradeFactory.Create(new FXForward { ID = "FXFWDPF", Type = "FXForward", Currency = "NZD", StrikeCurrency = "AUD", Notional = 1e6,
                StrikeCurrencyAmount = 1.1e6, Side = "Buy", TradeDate = today, Maturity = end, CounterParty = "CCP", ModelID = "NULL",
                MethodID = "ANALYTIC" }, m.Db);
            PortfolioFactory.Create(new Portfolio { ID = "PORTFOLIO", Type = "Portfolio", Currency = "AUD",
                TradeIDList = new[] { new PortfolioItem { ID = "SWAP5Y" }, new PortfolioItem { ID = "FXFWDPF" } } }, m.Db);
            ScenarioFactory.Create(new SingleQuoteScenario { ID = "BUMP5Y", Type = "SingleQuote", QuoteID = "AUDSWAP5Y", Shift = 0.0001 }, m.Db);
            ScenarioFactory.Create(new CurveShift { ID = "SHIFTNZD", Type = "CurveShift", CurveID = "NZDZERO", Shift = 0.0001 }, m.Db);
            ScenarioFactory.Create(new FXSpotScenario { ID = "SPOTUP", Type = "FXSpot", BaseCurrency = "NZD", OtherCurrency = "AUD", Shift = 0.01 }, m.Db);

            Portfolio portfolio = PortfolioFactory.Get("PORTFOLIO", m.Db, true);
            var scenarios = new[] { "BUMP5Y", "SHIFTNZD", "SPOTUP" }.Select(id => ScenarioFactory.Get(id, m.Db)).ToArray();
            PortfolioReport[] reports = portfolio.Sensitivities(today, m.Db, scenarios);

            Assert.Equal(new[] { "PV0", "BUMP5Y", "SHIFTNZD", "SPOTUP" }, reports.Select(r => r.ScenarioID));
            Func<int, int, double> pv = (s, t) => (double)reports[s].PVReports[t].PVInPortfolioCurrency;
            foreach (var r in reports) Assert.Equal(r.PVReports.Sum(t => (double)t.PVInPortfolioCurrency), r.TotalPV, 6);

            Trade swap = portfolio.TradeList()[0];
            YieldCurve aud = swap.DiscountCurve();
            double annuity = ((Swap)swap).Leg1().CashFlows().Sum(cf => cf.Acc * aud.P(cf.Pay));
            double pAud = aud.P(end), t = new ModelDayCounter().YearFraction(today, end);
            Func<double, double, double> forward = (spot, shift) =>
            {
                double pNzd = Math.Exp(-(0.01 + shift) * t);
                return pNzd * (1e6 - 1.1e6 * pAud / (spot * pNzd)) * spot;
            };

            Assert.InRange(pv(0, 0), -1.0, 1.0);
            Assert.Equal(forward(PricingMarket.Spot, 0), pv(0, 1), 6);
            // The bumped curve's annuity differs from the base one by about 1bp times the duration
            Assert.InRange(pv(1, 0) / (1e7 * 0.0001 * annuity), 0.999, 1.001);
            Assert.Equal(pv(0, 1), pv(1, 1), 6);
            Assert.Equal(pv(0, 0), pv(2, 0), 6);
            Assert.Equal(forward(PricingMarket.Spot, 0.0001), pv(2, 1), 6);
            Assert.Equal(pv(0, 0), pv(3, 0), 6);
            Assert.Equal(forward(PricingMarket.Spot + 0.01, 0), pv(3, 1), 6);

            Assert.Equal(0.021, QuoteFactory.Get("AUDSWAP5Y", m.Db).GetCurrentValue(), 12);
            Assert.Equal(PricingMarket.Spot, QuoteFactory.Get("NZDAUDSPOT", m.Db).GetCurrentValue(), 12);
            portfolio.Price(today);
            Assert.Equal(reports[0].TotalPV, portfolio.PricingReport().TotalPV, 6);
        }

        // Ten equally weighted P&Ls at 80%: VaR is the third worst, ES the mean of the two
        // below it; mirrored, the same from the top.
        [Fact]
        public void HistoricalVaRAndESOnTenEqualWeights()
        {
            double[] pl = { -10, 5, -3, 8, -1, 2, -7, 4, 0, 6 };
            double[] sorted = VaRStatistics.VaRAndES(pl, 0.8, false, 1.0, out int idx, out double var, out double es);
            Assert.Equal(new double[] { -10, -7, -3, -1, 0, 2, 4, 5, 6, 8 }, sorted);
            Assert.Equal(2, idx);
            Assert.Equal(-3.0, var);
            Assert.Equal(-8.5, es);

            VaRStatistics.VaRAndES(pl, 0.8, true, 1.0, out idx, out var, out es);
            Assert.Equal(2, idx);
            Assert.Equal(5.0, var);
            Assert.Equal(7.0, es);
        }

        // With decay 0.5 the oldest of four results weighs 1/15, under the 10% tail, so VaR
        // moves past it to the next worst; equally weighted, the worst is already a quarter. The
        // credit variant gives the same figures.
        [Fact]
        public void TimeDecayWeightsMoveTheVaRAndCVaRAgrees()
        {
            double[] pl = { -5, 1, -2, 3 };
            VaRStatistics.VaRAndES(pl, 0.9, false, 0.5, out int idx, out double var, out double es);
            Assert.Equal(1, idx);
            Assert.Equal(-2.0, var);
            Assert.Equal(-5.0, es);

            // At 60% the tail holds -5 and -2, weighing 1/15 and 4/15: ES is their weighted mean.
            VaRStatistics.VaRAndES(pl, 0.6, false, 0.5, out idx, out var, out es);
            Assert.Equal(1.0, var);
            Assert.Equal(-2.6, es, 12);
            CVaRStatistics.CVaRAndES(pl, 0.6, false, 0.5, new[] { "A", "", "B", "" }, new[] { 1, 0, 1, 0 }, out idx, out var, out es);
            Assert.Equal(1.0, var);
            Assert.Equal(-2.6, es, 12);

            VaRStatistics.VaRAndES(pl, 0.9, false, 1.0, out idx, out var, out es);
            Assert.Equal(0, idx);
            Assert.Equal(-5.0, var);
            Assert.Equal(-5.0, es);

            double[] sorted = CVaRStatistics.CVaRAndES(pl, 0.9, false, 0.5, new[] { "A", "", "B", "" }, new[] { 1, 0, 1, 0 },
                out idx, out var, out es);
            Assert.Equal(new double[] { -5, -2, 1, 3 }, sorted);
            Assert.Equal(1, idx);
            Assert.Equal(-2.0, var);
            Assert.Equal(-5.0, es);
        }

        [Fact]
        public void VaRStatisticsRefuseTooFewPointsOrABadDecay()
        {
            var ex = Assert.Throws<Exception>(() => VaRStatistics.VaRAndES(new double[] { 1, 2 }, 0.9, false, 1.0, out _, out _, out _));
            Assert.Equal("Need of at least 3 points to calculate statistics", ex.Message);
            ex = Assert.Throws<Exception>(() => CVaRStatistics.CVaRAndES(new double[] { 1, 2, 3 }, 0.9, false, 1.5,
                new[] { "", "", "" }, new int[3], out _, out _, out _));
            Assert.Equal("Invalid time decay parameter", ex.Message);
        }

        // A rate moving by absolute changes and a price by relative ones; the VCV matrix is
        // the population covariance of those returns and VaR is the multiplier times the standard
        // deviation of the sensitivities, the relative one taken on the last price.
        [Fact]
        public void AnalyticVaRFromTheCovarianceOfReturns()
        {
            var calculator = new AnalyticVaRCalculator(
                new[] { new[] { 1.0, 1.1, 1.0, 1.2 }, new[] { 100.0, 110.0, 99.0, 108.9 } }, new[] { "Absolute", "Relative" });
            // returns {0.1, -0.1, 0.2} and {0.1, -0.1, 0.1}
            double[][] vcv = calculator.VCVMatrix();
            Assert.Equal(7.0 / 450, vcv[0][0], 12);
            Assert.Equal(1.0 / 90, vcv[0][1], 12);
            Assert.Equal(1.0 / 90, vcv[1][0], 12);
            Assert.Equal(2.0 / 225, vcv[1][1], 12);

            double shift = 2 * 108.9;
            Assert.Equal(2.33 * Math.Sqrt(1e6 * 7 / 450 + 2 * 1000 * shift / 90 + shift * shift * 2 / 225),
                calculator.VaR(new[] { 1000.0, 2.0 }, 2.33), 9);

            var ex = Assert.Throws<Exception>(() => new AnalyticVaRCalculator(new[] { new[] { 1.0, 2.0 } }, new[] { "Log" }));
            Assert.Equal("Invalid return type in time series", ex.Message);
        }

        // Squared returns 1, 4, 9 (newest last) with decay 0.5 weigh 0.25, 0.5, 1 before the
        // (1 - lambda) scaling; normalised the weights sum to one. The simple average is their mean.
        [Fact]
        public void EWMAAndSMAVolatilities()
        {
            double[] squares = { 1, 4, 9 };
            Assert.Equal(Math.Sqrt(0.5 * 11.25), EWMA.Average(0.5, false, squares), 12);
            Assert.Equal(Math.Sqrt(0.5 * 11.25 / 0.875), EWMA.Average(0.5, true, squares), 12);
            Assert.Equal(Math.Sqrt(0.5 * 11.25 / 0.875), EWMA.Average(1.0, 0.5, true, new[] { 2.0, -1.0, 4.0 }), 12);
            Assert.Equal(Math.Sqrt(14.0 / 3), SMA.Average(squares), 12);
            Assert.Equal(Math.Sqrt(14.0 / 3), SMA.Average(1.0, new[] { 2.0, -1.0, 4.0 }), 12);
        }

        // GARCH with long-run vol 2%, weight 0.1 and persistence 0.8 on three returns: the
        // variance runs 0.0004, 0.000394, 0.0003952, 0.00039266. The predicted vol, the likelihood
        // objective and the residuals follow that recursion; the autocorrelation decays by
        // 0.1 x 0.2 + 0.8 per lag.
        [Fact]
        public void GARCHVarianceRecursionOnThreeReturns()
        {
            double[] returns = { 0.01, -0.02, 0.015 };
            Assert.Equal(Math.Sqrt(0.00039266), GARCH.PredictedVol(0.0, 0.02, 0.1, 0.8, false, returns), 12);

            double likelihood = Math.Log(0.0004) + 0.0001 / 0.0004 + Math.Log(0.000394) + 0.0004 / 0.000394
                + Math.Log(0.0003952) + 0.000225 / 0.0003952;
            Assert.Equal(likelihood, new GARCHObjectiveByMLE(returns, false).Value(new[] { 0.1, 0.8, 0.0, 0.02 }), 10);

            GARCH.Residuals(returns, "MLE", new[] { 0.1, 0.8, 0.0, 0.02 }, out double[] residuals, out double mu, out double s);
            Assert.Equal(0.5, residuals[0], 12);
            Assert.Equal(GARCH.PredictedVol(0.0, 0.02, 0.1, 0.8, true, returns), s, 12);

            Assert.Equal(0.005 * 0.1855 / 0.181, GARCH.AutoCorrelation(0.05, 0.9, false, 3, 1), 12);
            Assert.Equal(0.005 * 0.1855 / 0.181 * 0.905, GARCH.AutoCorrelation(0.05, 0.9, false, 3, 2), 12);
        }
    }
}
