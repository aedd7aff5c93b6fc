/*
 * Builds a fresh XML market database in a per-instance temporary folder for each test, with a flat
 * USD zero curve plus whatever rate, FX or Libor pieces the test needs. It then writes raw vol
 * quotes under the IDs each surface definition expects and creates the surface or cube through
 * ImpliedVolatilityFactory. Each object is loaded back, given its market data for today and
 * calibrated in that order, and then read at its own calibration targets. Two tests skip the
 * database and fit ZeroSurfaceFactory models directly on arrays of times, forwards, strikes and
 * vols.
 */
using System;
using System.IO;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using Xunit;

namespace TalriTia.Tests
{
    /// <summary>
    /// Volatility surfaces and cubes loaded through ImpliedVolatilityFactory from a temporary XML
    /// database, calibrated, and read back at their own quotes.
    /// </summary>
    public class SurfaceTests : IDisposable
    {
        /// <summary>
        /// Every quote in this file is stored against this date, and the zero-rate maturities are
        /// built as whole years after it.
        /// </summary>
        static readonly Date today = new Date(new DateTime(2020, 1, 15));
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose removes it afterwards.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "talritia-surf-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder only exists once something has been written to it; the recursive delete
            // also removes the subfolders the database creates.
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// The AU calendar and the Following convention are shared by every scheduler, spot and
        /// surface definition in this file.
        /// </summary>
        static Calendars Cal() { return new Calendars { "AU" }; }
        static BusinessDayConvention Following() { return new BusinessDayConvention("Following"); }

        DataBaseXml NewDataBase()
        {
            // Factory state is reset before each new database because every test creates the same
            // IDs again, USDZERO among them.
            FactoryManager.Empty();
            var db = new DataBaseXml(root);
            ZeroCurve(db, "USDZERO", "USD", 1.5);
            return db;
        }

        // Flat zero-rate curve from two ZeroRate quotes (in %)
        static void ZeroCurve(DataBaseXml db, string id, string ccy, double ratePct)
        {
            // Two nodes at the same rate under linear zero-rate interpolation give a flat curve.
            // Quote IDs are the curve ID plus the term, for example USDZERO1Y and USDZERO30Y.
            int[] years = { 1, 30 };
            var rates = new MarketRate[years.Length];
            for (int i = 0; i < years.Length; i++)
            {
                string qid = id + years[i] + "Y";
                QuoteFactory.Create(new ZeroRate { ID = qid, Type = "ZeroRate", Currency = ccy,
                    Maturity = new Date(new DateTime(2020 + years[i], 1, 15)) }, db);
                // The rate is stored in percent, as quoted, for example 1.5 or -0.5.
                db.AddQuote(qid, today, ratePct);
                rates[i] = new MarketRate { ID = qid, Include = true };
            }
            YieldCurveFactory.Create(new ZeroRateCurve { ID = id, Type = "ZeroRate", Currency = ccy,
                InterpolationType = "LinearZeroRate", MarketRateList = rates }, db);
        }

        // USD 3M Libor quote with its index scheduler, and a 3M leg scheduler
        static void Libor(DataBaseXml db)
        {
            var act360 = new DayCounter("Act/360");
            // The index scheduler fixes two days after the trade date on Act/360, and the USDL3M
            // cash quote refers to it by its ID.
            SchedulerFactory.Create(new IndexScheduler { ID = "USDL3MIDX", Type = "Libor", EffShift = new Period("2D"),
                BSD = Following(), DayCount = act360, Calendars = Cal() }, db);
            QuoteFactory.Create(new CashRate { ID = "USDL3M", Type = "CashRate", Currency = "USD",
                Term = new Period("3M"), SchedulerID = "USDL3MIDX" }, db);
            Leg(db, "USDFLOAT", "3M", "Act/360");
        }

        static void Leg(DataBaseXml db, string id, string tenor, string dayCount)
        {
            // Backward roll, a two-day effective shift, payment on the accrual end and fixing two
            // days before it.
            SchedulerFactory.Create(new StandardLegScheduler { ID = id, Type = "Standard", Tenor = new Period(tenor),
                EffShift = new Period("2D"), Roll = "Backward", BSD = Following(), DayCount = new DayCounter(dayCount),
                Calendars = Cal(), PayDelay = new Period("0D"), FixingTerm = new Period("-2D") }, db);
        }

        // Each FX quote set (ATM, RR25, BF25, RR10, BF10 in %) is read back within the tolerance of
        // its fit: exactly at the ATM node for LogNormal, which ignores the smile.
        [Theory]
        [InlineData(1e-10, 1e-10, new[] { "FlatLinear", "FlatSpline" })]
        [InlineData(1e-10, 0.02, new[] { "LogNormal" })]
        [InlineData(1e-3, 1e-3, new[] { "SABR", "FixedSABR", "SVI", "NormalMixture2F", "NormalMixture3F" })]
        [InlineData(2e-3, 2e-3, new[] { "SVITS1", "SVITS2", "Bloch2F" })]
        [InlineData(0.015, 0.015, new[] { "DD", "GlobalSABR", "Bloch3F", "Heston", "Heston++", "Merton", "Merton++" })]
        public void FXSurfaceGivesBackItsQuotes(double atmTolerance, double tolerance, string[] types)
        {
            var db = NewDataBase();
            // EUR is the base currency of the pair, so it gets its own curve next to the USD one
            // that NewDataBase already built.
            ZeroCurve(db, "EURZERO", "EUR", -0.5);
            QuoteFactory.Create(new SpotFX { ID = "EURUSDSPOT", Type = "SpotFX", Currency = "USD", BaseCurrency = "EUR",
                SettlementTime = new Period("2D"), BSD = Following(), Calendars = Cal() }, db);
            db.AddQuote("EURUSDSPOT", today, 1.10);
            // The spot index ties the quote to both currency curves, which the surface uses to get
            // its forwards.
            IndexFactory.Create(new SpotFXIndex { ID = "EURUSD", Type = "SpotFX", QuoteID = "EURUSDSPOT",
                CurrencyCurveID = "USDZERO", BaseCurrencyCurveID = "EURZERO" }, db);
            string[] terms = { "1M", "6M", "1Y", "2Y" };
            // Each loop index steps the quotes by expiry. At 1Y (e = 2) they are ATM 9.0, RR25
            // -0.7, BF25 0.25, RR10 -1.4 and BF10 0.8. This local root is a quote-ID prefix that
            // hides the temporary-folder field.
            for (int e = 0; e < terms.Length; e++)
            {
                string root = "EURUSDVol" + terms[e];
                db.AddQuote(root + "ATM", today, 8.0 + 0.5 * e);
                db.AddQuote(root + "RR25", today, -0.5 - 0.1 * e);
                db.AddQuote(root + "BF25", today, 0.25);
                db.AddQuote(root + "RR10", today, -1.0 - 0.2 * e);
                db.AddQuote(root + "BF10", today, 0.8);
            }

            foreach (string type in types)
            {
                // Each model type gets its own surface ID, with plus signs written as P, so
                // Heston++ becomes EURUSDVolHestonPP.
                string id = "EURUSDVol" + type.Replace("+", "P");
                ImpliedVolatilityFactory.Create(new FXSurface { ID = id, Type = "FX", ZeroSurfaceType = type,
                    QuoteList = terms, CurrencyPair = "EUR/USD", SpotFXID = "EURUSD",
                    ATMSpotThreshold = new Period("1Y"), DeltaSpotThreshold = new Period("1Y"), BSD = Following(),
                    SpotCalendars = Cal(), ValueCalendars = Cal(), SpotShift = new Period("2D"),
                    BackwardShift1 = new Period("0D"), BackwardShift2 = new Period("0D") }, db);
                var surface = (FXSurface)ImpliedVolatilityFactory.Get(id, db, false);
                // Market data for today has to be loaded before Calibrate can fit the quotes.
                surface.SetMarketData(today, db);
                surface.Calibrate(today);

                // Targets come back per expiry as decimals, for example vols[2][1] is the 1Y
                // second strike.
                surface.RetrieveCalibrationTarget(out Period[] expiries, out Date[] dates, out double[] fwds,
                    out double[][] strikes, out double[][] vols);
                // The 1Y put at 25 delta is ATM + BF25 - RR25 / 2
                Assert.Equal(0.09 + 0.0025 + 0.0035, vols[2][1], 12);
                for (int e = 0; e < expiries.Length; e++)
                {
                    for (int j = 0; j < strikes[e].Length; j++)
                    {
                        // Volatility is read at moneyness, the target strike over that expiry's
                        // forward.
                        double error = surface.Volatility(today, dates[e], strikes[e][j] / fwds[e]) - vols[e][j];
                        // Index 2 is the middle of the five strikes, the ATM node, which gets its
                        // own tolerance.
                        double tol = j == 2 ? atmTolerance : tolerance;
                        // The message names the model, the expiry and the strike, so a failure can
                        // be located.
                        Assert.True(Math.Abs(error) < tol, type + " at " + expiries[e] + " strike " + j + ": error " + error);
                    }
                }
            }
        }

        // A smile with a strike at or below zero, as strikes relative to a low rate forward give, is
        // fitted on its positive strikes; the time-dependent models still match each ATM quote.
        [Theory]
        [InlineData("Heston", 0.015)]
        [InlineData("Heston++", 0.015)]
        [InlineData("Merton++", 1e-4)]
        public void StochasticAndJumpSurfacesFitThePositiveStrikesOnly(string type, double atmTolerance)
        {
            // This model is built without a database and is calibrated straight from arrays.
            var surface = ZeroSurfaceFactory.Get(type);
            double[] times = { 0.5, 1.0 };
            // Strikes are moneyness with forwards of 1.0. The first strike of each row is -0.1,
            // with a 0.2 vol the fit should leave aside.
            double[][] strikes = { new[] { -0.1, 0.85, 0.93, 1.0, 1.07, 1.15 }, new[] { -0.1, 0.8, 0.9, 1.0, 1.1, 1.2 } };
            double[][] vols = { new[] { 0.2, 0.105, 0.095, 0.09, 0.092, 0.098 }, new[] { 0.2, 0.11, 0.098, 0.092, 0.095, 0.102 } };
            // The last argument is the position of strike 1.0 in each row, just as 1 is the
            // position of strike 100 in the interpolation test.
            surface.Calibrate(times, new[] { 1.0, 1.0 }, strikes, vols, new[] { 3, 3 });

            // The check starts at j = 1, which skips the negative strike. Index 3 is the ATM
            // strike and uses the model's ATM tolerance, while the others use ±0.015.
            for (int e = 0; e < times.Length; e++)
                for (int j = 1; j < strikes[e].Length; j++)
                    Assert.InRange(surface.Volatility(times[e], strikes[e][j]) - vols[e][j], j == 3 ? -atmTolerance : -0.015, j == 3 ? atmTolerance : 0.015);
        }

        // Between expiries an interpolated surface is linear in total variance (V2T)
        [Fact]
        public void InterpolatedSurfaceIsLinearInTotalVarianceBetweenExpiries()
        {
            var surface = ZeroSurfaceFactory.Get("FlatLinear");
            double[] times = { 0.5, 1.0 };
            double[] fwds = { 100.0, 100.0 };
            double[][] strikes = { new[] { 90.0, 100.0, 110.0 }, new[] { 90.0, 100.0, 110.0 } };
            double[][] vols = { new[] { 0.22, 0.20, 0.21 }, new[] { 0.21, 0.18, 0.19 } };
            // Strikes here are absolute and the forwards are 100, so the moneyness 1.0 read below
            // is the strike 100 node.
            surface.Calibrate(times, fwds, strikes, vols, new[] { 1, 1 });

            // 0.2^2 * 0.5 and 0.18^2 * 1.0 meet at 0.75 as (0.02 + 0.0324) / 2 = 0.0262
            Assert.Equal(Math.Sqrt(0.0262 / 0.75), surface.Volatility(0.75, 1.0), 12);
            // Flat in vol before the first and after the last expiry
            Assert.Equal(0.22, surface.Volatility(0.1, 0.9), 12);
            // At moneyness 1.1 (strike 110) the last expiry's vol is returned unchanged past t =
            // 1.
            Assert.Equal(0.19, surface.Volatility(3.0, 1.1), 12);
        }

        // Forward caplet vols by expiry and absolute strike, fitted by SABR per expiry
        [Fact]
        public void CapSurfaceGivesBackItsCapletVolatilities()
        {
            var db = NewDataBase();
            Libor(db);
            // The Libor index takes its fixing from the USDL3M quote and projects forwards on
            // USDZERO.
            IndexFactory.Create(new LiborIndex { ID = "USDLIBOR3M", Type = "Libor", QuoteID = "USDL3M",
                ProjCurveID = "USDZERO" }, db);
            string[] terms = { "1Y", "2Y", "5Y" };
            double[] strikes = { 0.01, 0.015, 0.02, 0.03, 0.04 };
            double[] smile = { 9.5, 2.5, 0.0, -0.2, 0.8 };
            // Quote IDs carry a one-based strike index. The 5Y (e = 2) second strike is 38 - 4 +
            // 2.5 = 36.5, which reads back as 0.365 below.
            for (int e = 0; e < terms.Length; e++)
                for (int s = 0; s < strikes.Length; s++)
                    db.AddQuote("USDCapFloorVol" + terms[e] + (s + 1), today, 38.0 - 2.0 * e + smile[s]);
            ImpliedVolatilityFactory.Create(new CapSurface { ID = "USDCAPVOL", Type = "Cap", ZeroSurfaceType = "SABR",
                QuoteList = terms, Strikes = strikes, QuoteType = "Forward", StrikeType = "Absolute",
                SpotLiborID = "USDLIBOR3M", SchedulerID = "USDFLOAT", DiscCurveID = "USDZERO" }, db);

            // SetMarketData then Calibrate, the same order as for the FX surface.
            var surface = (CapSurface)ImpliedVolatilityFactory.Get("USDCAPVOL", db, false);
            surface.SetMarketData(today, db);
            surface.Calibrate(today);

            surface.RetrieveCalibrationTarget(out double[] times, out Date[] dates, out double[] fwds,
                out double[][] k, out double[][] vols);
            Assert.Equal(0.365, vols[2][1], 12);
            // k holds absolute strikes, so dividing by each expiry's forward gives the moneyness
            // that Volatility expects.
            for (int e = 0; e < times.Length; e++)
                for (int s = 0; s < strikes.Length; s++)
                    Assert.InRange(surface.Volatility(today, dates[e], k[e][s] / fwds[e]) - vols[e][s], -1e-3, 1e-3);
        }

        // Swaption vols by expiry, tenor and strike relative to the forward swap rate, one SABR
        // surface per tenor
        [Fact]
        public void SwaptionCubeGivesBackItsQuotes()
        {
            var db = NewDataBase();
            Libor(db);
            Leg(db, "USDFIXED", "1Y", "30/360");
            // The swap scheduler pairs the 1Y 30/360 fixed leg with the 3M float leg and fixes on
            // USDL3M. The cube values forward swap rates with it on the USD curve.
            SchedulerFactory.Create(new IRSScheduler { ID = "USDIRS", Type = "FixFloat", Leg1GeneratorID = "USDFIXED",
                Leg2GeneratorID = "USDFLOAT", IndexID = "USDL3M" }, db);
            string[] expiries = { "1Y", "2Y", "5Y" };
            string[] tenors = { "2Y", "5Y" };
            var strikeList = new[] {
                new SwaptionStrike { ID = "M100", Type = "Relative", Value = -1.0 },
                new SwaptionStrike { ID = "M50", Type = "Relative", Value = -0.5 },
                new SwaptionStrike { ID = "ATM", Type = "ATM" },
                new SwaptionStrike { ID = "P50", Type = "Relative", Value = 0.5 },
                new SwaptionStrike { ID = "P100", Type = "Relative", Value = 1.0 },
                new SwaptionStrike { ID = "P200", Type = "Relative", Value = 2.0 } };
            double[] smile = { 24.0, 7.0, 0.0, -2.5, -3.0, -2.5 };
            // Quote IDs are expiry, tenor and strike ID. Values fall by 2.5 per expiry step and 2
            // per tenor step, and the strike offset is added on top.
            for (int e = 0; e < expiries.Length; e++)
                for (int t = 0; t < tenors.Length; t++)
                    for (int z = 0; z < strikeList.Length; z++)
                        db.AddQuote("USDSWPN" + expiries[e] + tenors[t] + strikeList[z].ID, today,
                            38.0 - 2.5 * e - 2.0 * t + smile[z]);
            ImpliedVolatilityFactory.Create(new SwaptionCube { ID = "USDSWPNVOL", Type = "Swaption",
                ZeroSurfaceType = "SABR", Currency = "USD", SchedulerID = "USDIRS", SwapDiscCurveID = "USDZERO",
                SwapProjCurveID = "USDZERO", ExpiryList = expiries, TenorList = tenors, StrikeList = strikeList }, db);

            // The cube is read through the VolatilityCube type, whose Volatility also takes a
            // tenor.
            var cube = (VolatilityCube)ImpliedVolatilityFactory.Get("USDSWPNVOL", db, false);
            cube.SetMarketData(today, db);
            cube.Calibrate(today);

            cube.RetrieveCalibrationTarget(out Period[] expTerms, out Period[] tenTerms, out Date[] dates,
                out double[][] fwds, out double[][][] strikes, out double[][][] vols);
            // Targets are indexed [tenor][expiry][strike]. Tenor 5Y, expiry 5Y and strike M50 give
            // 38 - 5 - 2 + 7 = 38, or 0.38 as a decimal.
            Assert.Equal(0.38 - 0.05 - 0.02 + 0.07, vols[1][2][1], 12);
            for (int t = 0; t < tenTerms.Length; t++)
                for (int e = 0; e < expTerms.Length; e++)
                    for (int z = 0; z < strikeList.Length; z++)
                        Assert.InRange(cube.Volatility(today, dates[e], tenTerms[t], strikes[t][e][z] / fwds[t][e]) - vols[t][e][z],
                            -1e-3, 1e-3);
        }
    }
}
