/*
 * Builds a regression from a portfolio by pricing it once on a date and recording each trade's PV
 * in trade currency as the expected old value for a later Regression.Run.
 */
using System;

using TalriTia;
using TalriTia.Trades;

namespace TalriTia.Regressions {
	public class RegressionEngine {
		public static Regression CreatePortfolioRegression(DataBase configDb, DataBase marketDb,
															string portfolioID, Date date, string regressionID) {
			// Looks up the portfolio by ID and delegates to the overload below.
			Portfolio portfolio = (Portfolio)configDb.Get<Portfolio>(portfolioID, ObjectCategory.Portfolios);
			return CreatePortfolioRegression(configDb, marketDb, portfolio, date, regressionID);
		}

		public static Regression CreatePortfolioRegression(DataBase configDb, DataBase marketDb,
															Portfolio portfolio, Date date, string regressionID) {
			// Set, SetMarketData and Price run in this order before PricingReport is read. The
			// report's PV entries become the tests, one per entry, in report order.
			portfolio.Set(configDb, true);
			portfolio.SetMarketData(date, marketDb);
			portfolio.Price(date, "PVRun");

			TradePVReport[] reports = portfolio.PricingReport().PVReports;

			int nTests = reports.Length;
			Regression regression = new Regression();
			regression.ID = regressionID;
			regression.Type = "PortfolioPV";
			regression.Description = "Pricing of portfolio " + portfolio.ID + " on " + date.ToString();
			regression.CalculationDate = date;
			RegressionTest[] tests = new RegressionTest[nTests];

			for (int i = 0; i < nTests; i++) {
				RegressionTest test = new RegressionTest();
				test.TradeID = reports[i].ID;
				test.OldValue = (double)reports[i].PVInTradeCurrency;
				tests[i] = test;
			}
			regression.Tests = tests;

			return regression;
		}
	}
}
