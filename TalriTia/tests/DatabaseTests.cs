/*
 * Tests the XML database and the object factories against a fresh copy of the sample data for each
 * test. xUnit builds a new DatabaseTests for each test, and each instance makes a SampleCopy. The
 * SampleCopy copies every sample XML file into its own temp folder, opens a DataBaseXml on it and
 * empties the factory caches. Dispose empties the caches again and deletes the folder, so no test
 * sees another test's writes or cached objects. Each test seeds or alters data through the
 * database or a factory, then checks what comes back, including the error messages for bad input.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using TalriTia.Valuation;
using SpotFX = TalriTia.Market.Quotes.SpotFX;
using Xunit;

// The factories cache objects in static dictionaries keyed by ID alone, and these tests empty them,
// so no two test classes may run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalriTia.Tests
{
    /// <summary>
    /// Implementing IDisposable makes xUnit call Dispose after each test, which removes that test's
    /// data copy.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// A copy of the sample database (example/data) in a temp folder, with the factory caches emptied.
        /// </summary>
        public class SampleCopy : IDisposable
        {
            public static readonly Date Today = new Date("01/03/2021");
            /// <summary>
            /// The GUID in "N" form is 32 hex digits without hyphens, so each instance gets its own
            /// folder name.
            /// </summary>
            public readonly string Root = Path.Combine(Path.GetTempPath(), "talritia-db-" + Guid.NewGuid().ToString("N"));
            public readonly DataBaseXml Db;

            public SampleCopy()
            {
                // The path comes from where this source file was compiled, not from the working
                // directory, so the example/data folder must still exist beside the tests at run
                // time.
                var sample = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "example", "data"));
                foreach (var file in Directory.GetFiles(sample, "*.xml", SearchOption.AllDirectories))
                {
                    // GetFullPath leaves no trailing separator, so the substring starts with one
                    // and keeps the subfolder. For example, sample/Counterparties/CCP.xml becomes
                    // Root/Counterparties/CCP.xml.
                    var copy = Root + file.Substring(sample.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
                Db = new DataBaseXml(Root);
                // Emptying after Db is built drops any object cached by an earlier test against
                // its deleted folder.
                FactoryManager.Empty();
            }

            /// <summary>
            /// With no argument, the compiler fills in this file's path.
            /// </summary>
            static string SourceFile([CallerFilePath] string path = "") => path;

            public void Dispose()
            {
                // Caches are emptied before the files go, so no cached object outlives its folder.
                FactoryManager.Empty();
                Directory.Delete(Root, true);
            }
        }

        readonly SampleCopy market = new SampleCopy();
        readonly DataBaseXml db;
        static readonly Date Today = SampleCopy.Today;

        public DatabaseTests() { db = market.Db; }

        public void Dispose() { market.Dispose(); }

        [Fact]
        public void StoresReadsListsAndDeletesObjects()
        {
            db.Create(new ClearingHouse { ID = "LCH", Type = "ClearingHouse", Description = "London", DisplayType = "CCP", Currency = "GBP" },
                ObjectCategory.Counterparties);
            db.Create(new BiLateralCounterparty { ID = "BANK", Type = "BiLateral", MethodType = "CTD", CTDCSAID = "AUDCSA" },
                ObjectCategory.Counterparties);

            Assert.True(File.Exists(Path.Combine(market.Root, "Counterparties", "LCH.xml")));
            Assert.Equal("GBP", db.Get<ClearingHouse>("LCH", ObjectCategory.Counterparties).Currency);
            Assert.Equal("BiLateral", db.ObjectType("BANK", ObjectCategory.Counterparties));

            // The type filter returns the new LCH and the sample's CCP. CCP's file gives no
            // DisplayType, so the listing fills in placeholder text instead.
            var houses = db.ListObjects(ObjectCategory.Counterparties, new[] { "ClearingHouse" });
            Assert.Equal(new[] { "CCP", "LCH" }, houses.Select(o => o.ID).OrderBy(id => id));
            var lch = houses.Single(o => o.ID == "LCH");
            Assert.Equal(new[] { "ClearingHouse", "London", "CCP" }, new[] { lch.Type, lch.Description, lch.DisplayType });
            Assert.Equal("DisplayType not provided", houses.Single(o => o.ID == "CCP").DisplayType);
            // Listing by category name with no filter counts LCH, BANK and the sample's CCP.
            Assert.Equal(3, db.ListObjects("Counterparties").Length);

            // The category can also be given as a lower-case string.
            Assert.True(db.EntryExists("BANK", "counterparties"));
            db.DeleteEntry("BANK", ObjectCategory.Counterparties);
            Assert.False(db.EntryExists("BANK", ObjectCategory.Counterparties));
            // Once the entry is deleted, a typed Get fails with a "File not found" message instead
            // of returning null.
            Assert.Contains("File not found", Assert.Throws<Exception>(() => db.Get<BiLateralCounterparty>("BANK", ObjectCategory.Counterparties)).Message);
        }

        [Fact]
        public void FactoriesLoadTheStoredClassOncePerIdWithItsDependencies()
        {
            var swap = TradeFactory.Get("SWAP5Y", db);
            Assert.IsType<FixFloatSwap>(swap);
            // A second Get for the same ID returns the cached instance; passing false yields a
            // different one.
            Assert.Same(swap, TradeFactory.Get("SWAP5Y", db));
            Assert.NotSame(swap, TradeFactory.Get("SWAP5Y", db, false));

            // Counterparty, model, method and the discount curve the CSA map names come with the trade
            Assert.IsType<ClearingHouse>(CounterpartyFactory.Get("CCP", db));
            // The trade's model is the very object the model factory holds, not a copy.
            Assert.IsType<NullModel>(swap.Model());
            Assert.Same(swap.Model(), ModelFactory.Get("NULL", db));
            Assert.IsType<Analytic>(swap.Method());
            var curve = YieldCurveFactory.Get("AUD3M", db);
            Assert.IsType<LiborCurve>(curve);
            Assert.Same(curve, swap.DiscountCurve());
            // ... and the curve shares its quotes with the quote factory
            var quote = QuoteFactory.Get("AUDSWAP5Y", db);
            Assert.IsType<SwapRate>(quote);
            Assert.Same(quote, curve.GetQuotes().Single(q => q.ID == "AUDSWAP5Y"));
            Assert.IsType<LiborIndex>(IndexFactory.Get("AUDBBSW3M", db));
            Assert.IsType<IRSScheduler>(SchedulerFactory.Get("AUDIRS", db));
        }

        [Fact]
        public void FactoriesRejectAnUnknownType()
        {
            // Reading through the database skips the factory, so the object's ID and Type can be
            // changed before it reaches one.
            var swap = db.Get<FixFloatSwap>("SWAP5Y", ObjectCategory.Trades);
            swap.ID = "ODD";
            swap.Type = "Swap";
            Assert.Contains("Invalid trade: Swap", Assert.Throws<Exception>(() => TradeFactory.Create(swap, db)).Message);
            db.Create(swap, ObjectCategory.Trades);
            Assert.Contains("Invalid trade type: Swap", Assert.Throws<Exception>(() => TradeFactory.Get("ODD", db)).Message);
            Assert.False(TradeFactory.IsSet("ODD"));

            // A ClearingHouse object stored with Type "Exchange" is still rejected, since dispatch
            // goes by Type, not by the stored class.
            db.Create(new ClearingHouse { ID = "ODD", Type = "Exchange" }, ObjectCategory.Counterparties);
            Assert.Contains("Invalid counterparty type: Exchange", Assert.Throws<Exception>(() => CounterpartyFactory.Get("ODD", db)).Message);
        }

        [Fact]
        public void SessionCachesAreResetAndEmptied()
        {
            var curve = YieldCurveFactory.Get("AUD3M", db);
            curve.SetMarketData(Today, db);
            curve.Calibrate(Today);
            var date = new Date("01/03/2024");
            // This is the discount factor three years past Today, matched to 6 decimal places.
            Assert.Equal(0.944682, curve.P(date), 6);
            curve.Calibrate(Today);
            Assert.Equal(0, curve.CalibrationIdx());   // unchanged quotes: no new calibration

            // IsSet reports through its out argument which factory holds the ID.
            Assert.True(FactoryManager.IsSet("AUD3M", out string type));
            Assert.Equal("YieldCurve", type);
            FactoryManager.IsSet("AUDSWAP5Y", out type);
            Assert.Equal("Quote", type);

            // ResetCalibration marks the curve uncalibrated (-1), so the next Calibrate runs again
            // and gives the same discount factor.
            FactoryManager.ResetCalibration();
            Assert.Equal(-1, curve.CalibrationIdx());
            curve.Calibrate(Today);
            Assert.Equal(0, curve.CalibrationIdx());
            Assert.Equal(0.944682, curve.P(date), 6);

            FactoryManager.Empty();
            // After Empty, asking about an unknown ID throws instead of returning false, and Get
            // builds a new curve.
            Assert.Contains("Object type unknown", Assert.Throws<Exception>(() => FactoryManager.IsSet("AUD3M", out type)).Message);
            Assert.NotSame(curve, YieldCurveFactory.Get("AUD3M", db));
        }

        [Fact]
        public void FuturesIdIsTheLastContractMaturingByTheDate()
        {
            // The contracts are written out of maturity order, so the lookup cannot rely on file
            // order.
            Directory.CreateDirectory(Path.Combine(market.Root, "Futures"));
            // 44361 = 14/06/2021, 44180 = 15/12/2020, 44270 = 15/03/2021
            File.WriteAllText(Path.Combine(market.Root, "Futures", "AUDFUT3M.xml"),
                "<FuturesList><FuturesContract><Maturity>44361</Maturity><ID>IRM1</ID></FuturesContract>" +
                "<FuturesContract><Maturity>44180</Maturity><ID>IRZ0</ID></FuturesContract>" +
                "<FuturesContract><Maturity>44270</Maturity><ID>IRH1</ID></FuturesContract></FuturesList>");

            Assert.Equal("IRH1", db.GetFuturesID("AUD", new Period("3M"), new Date("01/06/2021")));
            Assert.Equal("IRM1", db.GetFuturesID("AUD", new Period("3M"), new Date("14/06/2021")));
            Assert.Throws<Exception>(() => db.GetFuturesID("AUD", new Period("3M"), new Date("01/12/2020")));
            // No file exists for the 6M tenor, which gives a "not found" error.
            Assert.Contains("not found", Assert.Throws<Exception>(() => db.GetFuturesID("AUD", new Period("6M"), Today)).Message);
        }

        [Fact]
        public void ObjectTypeRejectsAFileWhoseIdDiffersFromItsName()
        {
            // The copy keeps ID CCP inside CCP2.xml, so reading it by file name fails the ID
            // check, and the factory fails too.
            File.Copy(Path.Combine(market.Root, "Counterparties", "CCP.xml"), Path.Combine(market.Root, "Counterparties", "CCP2.xml"));
            Assert.Contains("Wrong ID", Assert.Throws<Exception>(() => db.ObjectType("CCP2", ObjectCategory.Counterparties)).Message);
            Assert.Throws<Exception>(() => CounterpartyFactory.Get("CCP2", db));
        }

        [Fact]
        public void FXQuoteIsOneForOneCurrencyAndFoundFromEitherPair()
        {
            // The spot value 1.25 is stored for Today only.
            db.AddQuote("USDAUDSPOT", Today, 1.25);
            QuoteFactory.Create(new SpotFX { ID = "USDAUDSPOT", Type = "SpotFX", BaseCurrency = "USD", Currency = "AUD",
                SettlementTime = new Period("2D"), BSD = new BusinessDayConvention("Following"), Calendars = new Calendars { "AU" } }, db);

            // Identical currencies give 1.0 without a stored quote.
            Assert.Equal(1.0, db.GetFXQuote("XXX", "XXX", Today));
            Assert.Equal(1.25, db.GetFXQuote("USD", "AUD", Today));
            // The database looks up the pair only in the order given; inverting is left to the
            // quote factory.
            Assert.Throws<Exception>(() => db.GetFXQuote("AUD", "USD", Today));
            // The quote factory falls back on the inverse pair
            var quote = QuoteFactory.GetFXQuote("AUD", "USD", db);
            Assert.Equal("USDAUDSPOT", quote.ID);
            quote.SetMarketData(Today, db);
            Assert.Equal(1.25, quote.GetCurrentValue());
            // Identical currencies give no quote object at all.
            Assert.Null(QuoteFactory.GetFXQuote("AUD", "AUD", db));
        }

        [Fact]
        public void DiscountCurveFollowsTheCounterpartyType()
        {
            // Three CSA-to-curve entries are added to the map's first currency entry, and the map
            // is stored again so DiscountCurveID can read them.
            var map = db.CSAMap();
            map.Map[0].Map = map.Map[0].Map.Concat(new[] {
                new CSACurveMap { CSA = "Funding", CurveID = "AUDFUND" },
                new CSACurveMap { CSA = "BANKCSA", CurveID = "AUDOIS" },
                new CSACurveMap { CSA = "CHEAPEST", CurveID = "AUDCTD" } }).ToArray();
            db.UploadCSAMap(map);
            CounterpartyFactory.Create(new BiLateralCounterparty { ID = "POSTS", Type = "BiLateral", MethodType = "Posted", Posting = true, PostedCSAID = "BANKCSA" }, db);
            CounterpartyFactory.Create(new BiLateralCounterparty { ID = "RECEIVES", Type = "BiLateral", MethodType = "Posted", PostedCSAID = "BANKCSA" }, db);
            CounterpartyFactory.Create(new BiLateralCounterparty { ID = "CTD", Type = "BiLateral", MethodType = "CTD", CTDCSAID = "CHEAPEST" }, db);

            // A clearing house discounts on the <CCY>CSA curve
            var ccp = CounterpartyFactory.Get("CCP", db);
            // The clearing house's CSA curve resolves to the same cached AUD3M instance the curve
            // factory hands out.
            Assert.Same(YieldCurveFactory.Get("AUD3M", db), db.DiscountCurve("AUD", ccp));
            // A posting counterparty uses its PostedCSAID (BANKCSA gives AUDOIS). A non-posting
            // one falls back on the Funding entry (AUDFUND). A CTD counterparty uses its CTDCSAID
            // (CHEAPEST gives AUDCTD).
            Assert.Equal("AUDOIS", db.DiscountCurveID("AUD", CounterpartyFactory.Get("POSTS", db)));
            Assert.Equal("AUDFUND", db.DiscountCurveID("AUD", CounterpartyFactory.Get("RECEIVES", db)));
            Assert.Equal("AUDCTD", db.DiscountCurveID("AUD", CounterpartyFactory.Get("CTD", db)));
            // USD has no entry in the CSA map.
            Assert.Contains("Currency USD not defined", Assert.Throws<Exception>(() => db.DiscountCurveID("USD", ccp)).Message);

            // Create accepts the unknown "Netting" method; only the later Get rejects it.
            CounterpartyFactory.Create(new BiLateralCounterparty { ID = "ODD", Type = "BiLateral", MethodType = "Netting" }, db);
            Assert.Contains("Unknown CSA method", Assert.Throws<Exception>(() => CounterpartyFactory.Get("ODD", db)).Message);
        }
    }
}
