/*
 * Portfolio valuation, trade inventory filtering and regression runs are checked against the
 * sample database from DatabaseTests.SampleCopy. xUnit builds a new instance of this class for
 * each test, so each test gets its own SampleCopy, and Dispose disposes it. Quotes and trades that
 * a test adds therefore reach no other test. Two tests move the AUDSWAP5Y quote to 2.3, which
 * gives SWAP5Y the known value SwapPVAt230.
 */
using System;
using System.Linq;
using System.Text;
using TalriTia.Market.Quotes;
using TalriTia.Regressions;
using TalriTia.Trades;
using Xunit;

namespace TalriTia.Tests
{
    public class PortfolioTests : IDisposable
    {
        readonly DatabaseTests.SampleCopy market = new DatabaseTests.SampleCopy();
        readonly DataBaseXml db;
        static readonly Date Today = DatabaseTests.SampleCopy.Today;

        // SWAP5Y pays 2.10% on 10m AUD. With the 5Y AUD swap quote moved from 2.10% to 2.30% the curve
        // reprices a 5Y swap at 2.30%, so SWAP5Y is worth 0.20% x 10m x its fixed-leg annuity (4.73815)
        const double SwapPVAt230 = 94762.95;

        /// <summary>
        /// Collects all text that ShowRegression writes, so a test can search the output
        /// afterwards.
        /// </summary>
        class Text : TextDisplayer
        {
            public readonly StringBuilder All = new StringBuilder();
            public void AppendText(string text) { All.Append(text); }
        }

        public PortfolioTests() { db = market.Db; }

        public void Dispose() { market.Dispose(); }

        /// <summary>
        /// Trades are listed by ID only, so an ID with no stored trade is accepted here and only
        /// fails at pricing.
        /// </summary>
        void CreatePortfolio(string id, string currency, params string[] tradeIDs)
        {
            PortfolioFactory.Create(new Portfolio { ID = id, Type = "Portfolio", Currency = currency,
                TradeIDList = tradeIDs.Select(t => new PortfolioItem { ID = t }).ToArray() }, db);
        }

        [Fact]
        public void PortfolioIsValuedInItsCurrencyAndReportsAFailingTrade()
        {
            // Moving the quote from 2.10 to 2.30 gives SWAP5Y the nonzero value SwapPVAt230
            // instead of about zero.
            db.AddQuote("AUDSWAP5Y", Today, 2.3);
            // USD per AUD comes from the USDAUDSPOT index (1.25 AUD per USD); both its curves are AUD3M
            db.AddQuote("USDAUDSPOT", Today, 1.25);
            QuoteFactory.Create(new SpotFX { ID = "USDAUDSPOT", Type = "SpotFX", BaseCurrency = "USD", Currency = "AUD",
                SettlementTime = new Period("2D"), BSD = new BusinessDayConvention("Following"), Calendars = new Calendars { "AU" } }, db);
            IndexFactory.Create(new SpotFXIndex { ID = "USDAUDSPOT", Type = "SpotFX", QuoteID = "USDAUDSPOT",
                CurrencyCurveID = "AUD3M", BaseCurrencyCurveID = "AUD3M" }, db);
            CreatePortfolio("BOOK", "USD", "SWAP5Y", "NOSUCH");

            var portfolio = PortfolioFactory.Get("BOOK", db, false);
            portfolio.PriceFromScratch(Today, db, db);
            var report = portfolio.PricingReport();

            var swap = report.PVReports[0];
            Assert.Equal(SwapPVAt230, (double)swap.PVInTradeCurrency, 2);
            // The portfolio is in USD, so the AUD value is multiplied by 1 / 1.25 = 0.8 USD per
            // AUD: 0.8 x 94762.95 = 75810.36.
            Assert.Equal(0.8, (double)swap.FX, 12);
            Assert.Equal(0.8 * SwapPVAt230, (double)swap.PVInPortfolioCurrency, 2);
            // The total equals the converted swap alone, so the failing trade adds nothing to
            // TotalPV.
            Assert.Equal(0.8 * SwapPVAt230, report.TotalPV, 2);
            // The missing trade still gets a report row: Currency holds "Error" and the PV field
            // holds the error message.
            Assert.Equal("NOSUCH", report.PVReports[1].ID);
            Assert.Equal("Error", report.PVReports[1].Currency);
            Assert.Contains("File not found", (string)report.PVReports[1].PVInTradeCurrency);
        }

        [Fact]
        public void InventoryFiltersOnTypeBookAndCounterparty()
        {
            // Saves a relabelled copy, so the book holds two CCP trades that differ in DisplayType
            // and Book.
            var copy = TradeFactory.Get("SWAP5Y", db, false);
            copy.ID = "SWAP5Y2";
            copy.DisplayType = "IRS";
            copy.Book = "Other";
            TradeFactory.Create(copy, db);

            // Null and empty filters both match anything, so only the DisplayType filter applies
            // here and only the copy carries "IRS".
            var irs = TradeFactory.Inventory(db, "IRS", null, null);
            Assert.Equal(1, irs.NumberTrades);
            var item = irs.TradeList[0];
            Assert.Equal(new[] { "SWAP5Y2", "IRS", "Other", "CCP", "AUD", "NULL", "ANALYTIC", "01/03/2026" },
                new[] { item.ID, item.Type, item.Book, item.CounterParty, item.Currency, item.ModelID, item.MethodID, item.Maturity.ToString() });
            Assert.Equal(1e7, item.Notional);
            Assert.Equal("DisplayType not provided", item.ModelType);

            Assert.Equal(new[] { "SWAP5Y" }, TradeFactory.Inventory(db, "", "Example", null).TradeList.Select(t => t.ID));
            Assert.Equal(2, TradeFactory.Inventory(db, null, "", "CCP").NumberTrades);
            Assert.Equal(0, TradeFactory.Inventory(db, null, null, "BANK").NumberTrades);
        }

        [Fact]
        public void RegressionPassesOnTheSameMarketAndFailsAfterAQuoteChange()
        {
            CreatePortfolio("AUDBOOK", "AUD", "SWAP5Y");
            // The regression records current values as expected ones: with the quote still at
            // 2.10, the swap is priced at about zero.
            var regression = RegressionEngine.CreatePortfolioRegression(db, db, "AUDBOOK", Today, "REG");
            Assert.Equal("SWAP5Y", regression.Tests.Single().TradeID);
            Assert.Equal(0.0, regression.Tests[0].OldValue, 2);   // the swap is at the market rate
            db.Create(regression, ObjectCategory.Regressions);

            Assert.Equal("Passed", db.Get<Regression>("REG", ObjectCategory.Regressions).Run(db, db).Result);
            var text = new Text();
            ShowRegression.RunRegression(db, db, text);
            Assert.Contains("Regression result: PASSED!", text.All.ToString());

            // A new quote for the same date is read in a fresh session
            db.AddQuote("AUDSWAP5Y", Today, 2.3);
            // Emptying the factories makes the next run rebuild from the database, which now holds
            // the 2.3 quote.
            FactoryManager.Empty();
            var result = db.Get<Regression>("REG", ObjectCategory.Regressions).Run(db, db);
            Assert.Equal("Failed", result.Result);
            Assert.Equal("Mismatch in value", result.TestResults[0].TestComment);
            Assert.Equal(SwapPVAt230, (double)result.TestResults[0].NewValue, 2);
            text = new Text();
            // This overload runs only the regression named "REG" and returns false when it fails.
            Assert.False(ShowRegression.RunRegression(db, db, "REG", text));
            Assert.Contains("SWAP5Y: Mismatch in value. Old value = ", text.All.ToString());
        }
    }
}
