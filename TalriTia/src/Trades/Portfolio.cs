using System;
using TalriTia.Market;
using TalriTia.Risk.Scenarios;

namespace TalriTia.Trades
{
    /// <summary>
    /// Holds trades and one FX converter per trade, index-aligned. fxConverters[n] turns trade n's
    /// currency into the portfolio Currency.
    /// </summary>
    public class Portfolio : ObjectType
    {
        private int nTrades;
        private Trade[] tradeList;
        private FXConverter[] fxConverters;
        private PortfolioReport pricingReport;

        public string Currency { get; set; }
        public PortfolioItem[] TradeIDList { get; set; }

        public override void Set(DataBase db, bool unique)
        {
             // TradeIDList must be non-null. An empty list gives no trades and a TotalPV of 0.
             nTrades = TradeIDList.Length;
            tradeList = new Trade[nTrades];
            fxConverters = new FXConverter[nTrades];
            for (int n = 0; n < nTrades; n++)
            {
                tradeList[n] = TradeFactory.Get(TradeIDList[n].ID, db, unique, true);
                fxConverters[n] = IndexFactory.GetFXConverter(tradeList[n].Currency, Currency, db, unique);
                // Direction is trade currency to portfolio currency, so Forward multiplies a trade
                // PV into portfolio currency.
                fxConverters[n].SetConversionDirection(tradeList[n].Currency, Currency);
            }
        }

        /// <summary>
        /// Static setup always reads configDb with unique = true. Market data always comes from
        /// marketDb.
        /// </summary>
        public void PriceFromScratch(Date valDate, DataBase configDb, DataBase marketDb, string scenarioID = "PVRun")
        {
            /*
             * This method does the following:
             * 1. Gets portfolio trades from configuration DB
             * 2. For each trade, calls Trade.Set()
             * 3. Sets market for each trade
             * 4. For each trade, looks for the fx converter between trade's ccy and portfolio's, 
             *    calls FXConverter.Set() and sets the conversion direction of the trade's ccy.
             * 5. Calibrates fx converter
             * 6. Prices the portfolio
             */

            nTrades = TradeIDList.Length;
            tradeList = new Trade[nTrades];
            fxConverters = new FXConverter[nTrades];

            TradePVReport[] reports = new TradePVReport[nTrades];
            double totalPV = 0.0;

            for (int n = 0; n < nTrades; n++)
            {
                // A placeholder holding only the ID, so a failure while loading the trade still
                // leaves a row that names it.
                reports[n] = new TradePVReport{ID=TradeIDList[n].ID};
                try
                {
                    tradeList[n] = TradeFactory.Get(TradeIDList[n].ID, configDb, true, true);
                    // Replaced by the full report once the trade is loaded.
                    reports[n] = new TradePVReport(tradeList[n]);
                    fxConverters[n] = IndexFactory.GetFXConverter(tradeList[n].Currency, Currency, configDb, true);
                    fxConverters[n].SetConversionDirection(tradeList[n].Currency, Currency);

                    tradeList[n].Set(configDb, true);
                    tradeList[n].SetMarketData(valDate, marketDb);
                    fxConverters[n].SetMarketData(valDate, marketDb);

                    double PV = tradeList[n].PV(valDate);
                    fxConverters[n].Calibrate(valDate);
                    double fx = fxConverters[n].Forward(valDate, false);

                    reports[n].PVInTradeCurrency = PV;
                    reports[n].PVInPortfolioCurrency = PV * fx;
                    reports[n].FX = fx;
                    // Only trades that priced add to the total. With PVs 100 and 50 at FX 1.1, and
                    // a third trade failing, TotalPV is 165.
                    totalPV += PV * fx;
                }
                catch(Exception ex)
                {
                    // Failure rows hold strings, which is why these report fields are typed
                    // object. The message goes in PVInTradeCurrency here.
                    reports[n].Currency = "Error";
                    reports[n].PVInTradeCurrency = ex.Message;
                    reports[n].PVInPortfolioCurrency = "Error";
                    reports[n].FX = "Error";
                }
            }

            pricingReport = new PortfolioReport();
            pricingReport.TotalPV = totalPV;
            pricingReport.PVReports = reports;
            pricingReport.ScenarioID = scenarioID;
        }

        /// <summary>
        /// Needs Set or PriceFromScratch first. Unlike pricing, one failing trade stops the loop,
        /// and the error carries that trade's ID.
        /// </summary>
        public void SetMarketData(Date valDate, DataBase db)
        {
            for (int n=0; n < nTrades; n++)
            {
                try
                {
                    tradeList[n].SetMarketData(valDate, db);
                    fxConverters[n].SetMarketData(valDate, db);
                }
                catch(Exception ex) { throw new Exception("Could not set market data for trade " + tradeList[n].ID + "\n" + ex.Message); }
                
            }
        }

        /// <summary>
        /// Expects Set and SetMarketData already done. On failure the message sits in
        /// PVInPortfolioCurrency, not PVInTradeCurrency as in PriceFromScratch.
        /// </summary>
        public void Price(Date valDate, string scenarioID = "PVRun") // returns the sum of trades PV's converted to the portfolio currency
        {
            /* A portfolio can PV its trades indepedently if they haven't been set so, by calling PriceFromScratch().
             * 1. That method sets everything anyway, so that requires extra work. This one instead expects everything is already set
             * 2. MarketDataSetter sets market data in all trades, files in replacement with Set/Calibrate. This implies there is no need
             *    of sending the markets to the trades, as they already have it.
             * 3. Sensitivities function uses the fewer additional function needed from the above to calculate each scenario's PV
             */

            TradePVReport[] reports = new TradePVReport[nTrades];
            double totalPV = 0.0;

            for (int n = 0; n < nTrades; n++)
            {
                // Built outside the try, so every tradeList entry must be non-null.
                reports[n] = new TradePVReport(tradeList[n]);
                try
                {
                    double PV = tradeList[n].PV(valDate);
                    // The converter is calibrated on every call, after the trade PV and before
                    // reading the rate.
                    fxConverters[n].Calibrate(valDate);
                    double fx = fxConverters[n].Forward(valDate, false);

                    reports[n].PVInTradeCurrency = PV;
                    reports[n].PVInPortfolioCurrency = PV * fx;
                    reports[n].FX = fx;
                    totalPV += PV * fx;
                }
                catch(Exception ex)
                {
                    reports[n].PVInTradeCurrency = "Could not price";
                    reports[n].PVInPortfolioCurrency = ex.Message;
                    reports[n].FX = "N/A";
                }
            }

            pricingReport = new PortfolioReport();
            pricingReport.TotalPV = totalPV;
            pricingReport.PVReports = reports;
            pricingReport.ScenarioID = scenarioID;
        }

        public PortfolioReport PricingReport() { return pricingReport; }

        /// <summary>
        /// Returns nScenarios + 1 reports: index 0 is the base run "PV0" and index n + 1 is
        /// scenario n. Market data is set once. Each scenario is generated before pricing and reset
        /// before the next one starts.
        /// </summary>
        public PortfolioReport[] Sensitivities(Date valDate, DataBase marketDb, Scenario[] scenarios)
        {
            SetMarketData(valDate, marketDb); // it is better to do it this way so that we can do several portf.SensApp calls w/o having to set and calibrate every time.
            int nScenarios = scenarios.Length;
            PortfolioReport[] pricingReports = new PortfolioReport[nScenarios + 1]; // includes base case

            Price(valDate, "PV0");
            // Every Price call builds a new report object, so entries stored earlier are not
            // overwritten.
            pricingReports[0] = PricingReport(); // base case

            for (int n=0; n<nScenarios; n++)
            {
                scenarios[n].Generate();
                Price(valDate, scenarios[n].ID);
                pricingReports[n + 1] = PricingReport();
                scenarios[n].Reset();
            }

            return pricingReports;
        }

        public Trade[] TradeList() { return tradeList; }
    }

    public class PortfolioItem
    {
        public string ID { get; set; }
    }

    /***********************
     * REPORT OBJECTS
     * **********************/

    public class PortfolioReport // look at PricingReport for more info about this structure.
    {
        public string ScenarioID { get; set; }
        public double TotalPV { get; set; }
        public TradePVReport[] PVReports { get; set; }
    }

    public class TradePVReport
    {
        public TradePVReport() { }

        public TradePVReport(Trade trade)
        {
            ID = trade.ID;
            Maturity = trade.Maturity;
            Currency = trade.Currency;
            Notional = trade.Notional;
        }

        public string ID { get; set; }
        public Date Maturity { get; set; }
        public string Currency { get; set; }
        public double Notional { get; set; }
        public object PVInTradeCurrency { get; set; }
        public object PVInPortfolioCurrency { get; set; }
        public object FX { get; set; }
    }

    // **********************
    // FACTORIES AND BUILDERS
    // **********************

    public class PortfolioFactory : ObjectFactory<Portfolio>
    {
        private static string objectCategory = "portfolio";
        private static ObjectCategory category = ObjectCategory.Portfolios;


        /// <summary>
        /// With register on, the first call builds and caches the portfolio by id. Later calls
        /// return the cached object and ignore db and set. With register off, a new object is built
        /// every time.
        /// </summary>
        public static Portfolio Get(string id, DataBase db, bool set, bool register = true)
        {
            Portfolio portfolio = null;

            if (register)
            {
                if (!Get(id, out portfolio))
                {
                    portfolio = Set(id, db, set);
                    Add(id, portfolio);
                }
            }
            else portfolio = Set(id, db, set);

            return portfolio;
        }

        public static void Create(Portfolio obj, DataBase db)
        {
            string type = obj.Type;
            if (type == "Portfolio") { db.Create<Portfolio>(obj, category); }
            else throw new System.Exception("Invalid " + objectCategory + " type: " + type);
        }

        private static Portfolio Set(string id, DataBase db, bool set)
        {
            Portfolio portfolio = null;

            string type = db.ObjectType(id, category);
            if (type == "Portfolio") portfolio = db.Get<Portfolio>(id, category);
            else throw new System.Exception("Invalid " + objectCategory + " type: " + type);

            // Set is always called with unique = true here.
            if (set) portfolio.Set(db, true);

            return portfolio;

        }
    }
}
