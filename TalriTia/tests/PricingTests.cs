using System;
using System.Linq;
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using TalriTia.Valuation;
using Xunit;

namespace TalriTia.Tests
{
    [CollectionDefinition("Pricing market")]
    public class PricingMarketCollection : ICollectionFixture<PricingMarket> { }

    /// <summary>
    /// The sample database (AUD 3M curve on 01/03/2021, SWAP5Y, CCP, NULL, ANALYTIC) copied to a
    /// temporary folder, with an NZD zero curve flat at 1% and an NZD/AUD spot of 1.08 settling the
    /// same day, with its SpotFX index, added in code. The factories cache by ID alone, so they are
    /// emptied at the start and the end.
    /// </summary>
    public class PricingMarket : IDisposable
    {
        public readonly Date Today = new Date("01/03/2021");
        public readonly DataBaseXml Db;
        readonly DatabaseTests.SampleCopy sample = new DatabaseTests.SampleCopy();
        public const double Spot = 1.08;

        public PricingMarket()
        {
            Db = sample.Db;

            foreach (var pillar in new[] { "NZD1Y|01/03/2022", "NZD30Y|01/03/2051" })
            {
                var p = pillar.Split('|');
                QuoteFactory.Create(new ZeroRate { ID = p[0], Type = "ZeroRate", Currency = "NZD", Maturity = new Date(p[1]) }, Db);
                Db.AddQuote(p[0], Today, 1.0);
            }
            YieldCurveFactory.Create(new ZeroRateCurve
            {
                ID = "NZDZERO", Type = "ZeroRate", Currency = "NZD", InterpolationType = "LinearZeroRate",
                MarketRateList = new[] { new MarketRate { ID = "NZD1Y", Include = true }, new MarketRate { ID = "NZD30Y", Include = true } }
            }, Db);
            var map = Db.CSAMap();
            map.Map = map.Map.Concat(new[] { new CurrencyCSACurveMap { Currency = "NZD", Map = new[] { new CSACurveMap { CSA = "NZDCSA", CurveID = "NZDZERO" } } } }).ToArray();
            Db.UploadCSAMap(map);

            QuoteFactory.Create(new Market.Quotes.SpotFX { ID = "NZDAUDSPOT", Type = "SpotFX", Currency = "AUD", BaseCurrency = "NZD",
                SettlementTime = new Period("0D"), BSD = new BusinessDayConvention("Following"), Calendars = new Calendars { "AU" } }, Db);
            Db.AddQuote("NZDAUDSPOT", Today, Spot);
            IndexFactory.Create(new SpotFXIndex { ID = "NZDAUDSPOT", Type = "SpotFX", QuoteID = "NZDAUDSPOT",
                CurrencyCurveID = "AUD3M", BaseCurrencyCurveID = "NZDZERO" }, Db);
        }

        public LegSchedule Schedule(string schedulerID, Date start, Date end)
        {
            return ((LegScheduler)SchedulerFactory.Get(schedulerID, Db)).Schedule(start, end);
        }

        /// <summary>
        /// Writes the trade, loads it back through the factory with its market data, as the views do.
        /// </summary>
        public Trade Load(Trade trade)
        {
            if (trade.CounterParty == null) trade.CounterParty = "CCP";
            if (trade.ModelID == null) trade.ModelID = "NULL";
            if (trade.MethodID == null) trade.MethodID = "ANALYTIC";
            TradeFactory.Create(trade, Db);
            return Load(trade.ID);
        }

        public Trade Load(string id)
        {
            Trade trade = TradeFactory.Get(id, Db);
            trade.SetMarketData(Today, Db);
            trade.SetCalculateAll(true);
            return trade;
        }

        public void Dispose() { sample.Dispose(); }
    }

    [Collection("Pricing market")]
    public class PricingTests
    {
        readonly PricingMarket m;
        readonly Date today;

        public PricingTests(PricingMarket market)
        {
            m = market;
            today = market.Today;
        }

        static double Annuity(CashFlow[] flows, YieldCurve curve, Date after)
        {
            return flows.Where(cf => cf.Pay > after).Sum(cf => cf.Acc * curve.P(cf.Pay));
        }

        static double BlackCall(double f, double k, double stDev)
        {
            double d1 = Math.Log(f / k) / stDev + 0.5 * stDev;
            return f * Maths.Functions.NormalFunction.Cumulative(d1) - k * Maths.Functions.NormalFunction.Cumulative(d1 - stDev);
        }

        static double Nzd(Date d, Date today)
        {
            return Math.Exp(-0.01 * new ModelDayCounter().YearFraction(today, d));
        }

        FixLeg Fixed(string ccy, double notional, string side, double coupon, string scheduler, Date start, Date end, bool principal = false)
        {
            var leg = new FixLeg { Currency = ccy, Notional = notional, Side = side, Coupon = coupon, SchedulerID = scheduler, IncludePrincipal = principal,
                PrincipalPayment = principal ? new PrincipalPayment { Amount = notional, Currency = ccy } : null };
            leg.GenerateCashFlows(m.Schedule(scheduler, start, end));
            return leg;
        }

        FundingLeg Floating(string ccy, double notional, string side, double spreadBp, Date start, Date end, bool principal = false)
        {
            var leg = new FundingLeg { Currency = ccy, Notional = notional, Side = side, Spread = spreadBp, SchedulerID = "AUDFLT3M",
                IndexIDs = new[] { "AUDBBSW3M" }, IncludePrincipal = principal,
                PrincipalPayment = principal ? new PrincipalPayment { Amount = notional, Currency = ccy } : null };
            leg.GenerateCashFlows(m.Schedule("AUDFLT3M", start, end));
            return leg;
        }

        // The sample 5Y payer swap at its market rate is worth nothing; paying 1% more
        // costs the notional times 1% times the fixed-leg annuity.
        [Fact]
        public void FixFloatSwapAtMarketIsWorthZeroAndOffMarketCostsTheAnnuity()
        {
            Trade par = m.Load("SWAP5Y");
            par.Calculate(today, today);
            var report = (SwapPricingReport)par.PricingReport();
            Assert.InRange((double)report.PV, -1.0, 1.0);
            Assert.Equal((double)report.PV, (double)report.UnderlyingTotals[1].Dirty + (double)report.UnderlyingTotals[2].Dirty, 6);
            Assert.True((double)report.UnderlyingTotals[1].Dirty < -900000.0);

            var swap = m.Db.Get<FixFloatSwap>("SWAP5Y", ObjectCategory.Trades);
            swap.ID = "SWAP5Y310";
            swap.FirstLeg.Coupon = 3.1;
            foreach (var cf in swap.FirstLeg.CashFlowList) cf.Coupon = 3.1;
            Trade off = m.Load(swap);
            double annuity = Annuity(((Swap)off).Leg1().CashFlows(), off.DiscountCurve(), today);
            Assert.InRange(annuity, 4.5, 5.0);
            Assert.Equal((double)report.PV - 1e7 * 0.01 * annuity, off.PV(today), 4);
        }

        // The other vanilla swaps: a 10bp basis on 3M BBSW is worth 10bp on the leg's
        // annuity; an OIS float leg telescopes to P(start) - P(end); an NZD fixed leg with principal
        // is worth spot times its flows on the NZD curve, and an AUD float leg with principal whose
        // notional resets to the NZD one at the forward is worth its first notional, spot x 1m.
        [Fact]
        public void TenorOISAndCrossCurrencySwapsPriceOnTheirCurves()
        {
            Date end = new Date("01/03/2024");
            Trade tenor = m.Load(new TenorSwap { ID = "TENOR", Type = "TenorSwap", Currency = "AUD", Notional = 1e6, TradeDate = today, Maturity = end,
                FirstLeg = Floating("AUD", 1e6, "Pay", 0, today, end), SecondLeg = Floating("AUD", 1e6, "Receive", 10, today, end) });
            double tenorPV = tenor.PV(today);
            YieldCurve aud = tenor.DiscountCurve();
            Assert.Equal(1e6 * 0.001 * Annuity(((Swap)tenor).Leg2().CashFlows(), aud, today), tenorPV, 6);

            QuoteFactory.Create(new CashRate { ID = "AONIA", Type = "CashRate", Currency = "AUD", Term = new Period("1D"), SchedulerID = "AUDBBSW3M" }, m.Db);
            IndexFactory.Create(new OvernightIndex { ID = "AONIAIDX", Type = "Overnight", QuoteID = "AONIA", ProjCurveID = "AUD3M" }, m.Db);
            var oiLeg = new OILeg { Currency = "AUD", Notional = 1e6, Side = "Pay", SchedulerID = "AUDFIX6M", IndexIDs = new[] { "AONIAIDX" } };
            oiLeg.GenerateCashFlows(m.Schedule("AUDFIX6M", today, end));
            Trade ois = m.Load(new OISwap { ID = "OIS", Type = "OISwap", Currency = "AUD", Notional = 1e6, TradeDate = today, Maturity = end,
                FirstLeg = Fixed("AUD", 1e6, "Receive", 1.8, "AUDFIX6M", today, end), SecondLeg = oiLeg });
            double oisPV = ois.PV(today);
            CashFlow[] oi = oiLeg.CashFlowList;
            Assert.Equal(1e6 * (0.018 * Annuity(oi, aud, today) - (aud.P(oi[0].AccStart) - aud.P(oi.Last().AccEnd))), oisPV, 6);

            Trade xccy = m.Load(new FixFloatSwap { ID = "XCCY", Type = "FixFloatSwap", Currency = "AUD", Notional = 1e6, TradeDate = today, Maturity = end,
                ResettingLeg = "Leg2", FirstLeg = Fixed("NZD", 1e6, "Receive", 1.0, "AUDFIX6M", today, end, principal: true),
                SecondLeg = Floating("AUD", 1e6, "Pay", 0, today, end, principal: true) });
            xccy.Calculate(today, today);
            var report = (SwapPricingReport)xccy.PricingReport();
            CashFlow[] nzd = ((Swap)xccy).Leg1().CashFlows();
            double nzdLeg = 1e6 * nzd.Sum(cf => 0.01 * cf.Acc * Nzd(cf.Pay, today)) + 1e6 * Nzd(nzd.Last().Pay, today);
            Assert.Equal(PricingMarket.Spot * nzdLeg, (double)report.UnderlyingTotals[1].Dirty, 6);
            Assert.Equal(-PricingMarket.Spot * 1e6, (double)report.UnderlyingTotals[2].Dirty, 6);
            Assert.Equal((double)report.PV, (double)report.UnderlyingTotals[1].Dirty + (double)report.UnderlyingTotals[2].Dirty, 6);
        }

        // A running 4% bond: dirty is its discounted flows, accrued is 90 days of coupon,
        // clean is dirty less accrued.
        [Fact]
        public void FixBondDirtyIsDiscountedFlowsAndCleanLessAccrued()
        {
            Date start = new Date("01/12/2020"), end = new Date("01/12/2023");
            Trade bond = m.Load(new FixBond { ID = "BOND4", Type = "FixBond", Currency = "AUD", Notional = 100, TradeDate = start, Maturity = end,
                BondLeg = Fixed("AUD", 100, "Receive", 4.0, "AUDFIX6M", start, end, principal: true) });
            bond.Calculate(today, today);
            var report = (BondPricingReport)bond.PricingReport();

            YieldCurve aud = bond.DiscountCurve();
            CashFlow[] flows = ((Bond)bond).CashFlows();
            double dirty = flows.Sum(cf => 4.0 * cf.Acc * aud.P(cf.Pay)) + 100 * aud.P(flows.Last().Pay);
            Assert.Equal(dirty, (double)report.PV, 8);
            Assert.Equal(dirty, (double)report.UnderlyingTotals.Dirty, 8);
            Assert.Equal(4.0 * 90 / 365, (double)report.UnderlyingTotals.Accrued, 10);
            Assert.Equal(dirty - 4.0 * 90 / 365, (double)report.UnderlyingTotals.Clean, 8);
        }

        // A 2% cap on 3M BBSW starting in three months, with a flat 20% caplet surface, is
        // the sum of its Black caplets.
        [Fact]
        public void CapIsTheSumOfBlackCaplets()
        {
            string[] terms = { "1Y", "5Y" };
            for (int e = 0; e < terms.Length; e++)
                for (int s = 1; s <= 3; s++)
                    m.Db.AddQuote("AUDCapFloorVol" + terms[e] + s, today, 20.0);
            ImpliedVolatilityFactory.Create(new CapSurface { ID = "AUDCAPVOL", Type = "Cap", ZeroSurfaceType = "FlatLinear",
                QuoteList = terms, Strikes = new[] { 0.01, 0.02, 0.03 }, QuoteType = "Forward", StrikeType = "Absolute",
                SpotLiborID = "AUDBBSW3M", SchedulerID = "AUDFLT3M", DiscCurveID = "AUD3M" }, m.Db);
            ModelFactory.Create(new BlackSurface { ID = "BLACKCAP", Type = "BlackSurface", VolatilitySurfaceID = "AUDCAPVOL" }, m.Db);

            Date start = new Date("01/06/2021"), end = new Date("01/06/2023");
            var leg = new CapFloorLeg { Currency = "AUD", Notional = 1e6, Side = "Receive", SchedulerID = "AUDFLT3M",
                IndexIDs = new[] { "AUDBBSW3M" }, Strike = 2.0, OptionType = "Cap" };
            leg.GenerateCashFlows(m.Schedule("AUDFLT3M", start, end));
            Trade cap = m.Load(new CapFloor { ID = "CAP", Type = "CapFloor", Currency = "AUD", Notional = 1e6, TradeDate = today, Maturity = end,
                ModelID = "BLACKCAP", BondLeg = leg });

            double pv = cap.PV(today);
            YieldCurve aud = cap.DiscountCurve();
            var index = (LiborIndex)((Bond)cap).Leg().Indexes()[0];
            double expected = leg.CashFlowList.Sum(cf => 1e6 * cf.Acc * aud.P(cf.Pay)
                * BlackCall(index.Forward(cf.Fixing), 0.02, 0.2 * Math.Sqrt(new ModelDayCounter().YearFraction(today, cf.Fixing))));
            Assert.Equal(8, leg.CashFlowList.Length);
            Assert.True(expected > 1000.0);
            Assert.Equal(expected, pv, 6);
        }

        // A coupon on 100 paying a CMS rate, the 5Y swap rate or the 5Y less the 2Y, fixed in a year,
        // on a flat 30% swaption cube: capped at c it is c less a put at c, floored at c it is c plus
        // a call, so the two together pay c plus the CMS forward, and half a percent more on c is
        // half a percent more on their sum.
        [Fact]
        public void CappedAndFlooredCMSCouponsPayTheStrikePlusTheRate()
        {
            foreach (string e in new[] { "1Y", "2Y" })
                foreach (string t in new[] { "1Y", "5Y" })
                    foreach (string k in new[] { "M50", "ATM", "P50" })
                        m.Db.AddQuote("AUDSWPN" + e + t + k, today, 30.0);
            ImpliedVolatilityFactory.Create(new SwaptionCube { ID = "AUDSWPNVOL", Type = "Swaption", ZeroSurfaceType = "FlatLinear", Currency = "AUD",
                SchedulerID = "AUDIRS", SwapDiscCurveID = "AUD3M", SwapProjCurveID = "AUD3M", ExpiryList = new[] { "1Y", "2Y" }, TenorList = new[] { "1Y", "5Y" },
                StrikeList = new[] { new SwaptionStrike { ID = "M50", Type = "Relative", Value = -0.5 }, new SwaptionStrike { ID = "ATM", Type = "ATM" },
                    new SwaptionStrike { ID = "P50", Type = "Relative", Value = 0.5 } } }, m.Db);
            ModelFactory.Create(new BlackSwaption { ID = "BLACKSWPN", Type = "BlackSwaption", CalibrateModel = true, VolatilityCubeID = "AUDSWPNVOL" }, m.Db);
            foreach (string tenor in new[] { "2Y", "5Y" })
                IndexFactory.Create(new CMSIndex { ID = "CMS" + tenor, Type = "CMS", QuoteID = "AUDSWAP" + tenor, DiscCurveID = "AUD3M", ProjCurveID = "AUD3M" }, m.Db);
            IndexFactory.Create(new CMSSpreadIndex { ID = "CMS5YONLY", Type = "CMSSpread", CMS1ID = "CMS5Y", CMS2ID = "CMS2Y", Coeff1 = 1, Coeff2 = 0 }, m.Db);
            IndexFactory.Create(new CMSSpreadIndex { ID = "CMS5Y2Y", Type = "CMSSpread", CMS1ID = "CMS5Y", CMS2ID = "CMS2Y", Coeff1 = 1, Coeff2 = -1, Correlation = 80 }, m.Db);

            Date start = new Date("01/03/2022"), end = new Date("01/09/2022");
            Func<string, string, string, double> coupon = (index, floor, cap) =>
            {
                var leg = new PowerLeg { Currency = "AUD", Notional = 100, Side = "Receive", SchedulerID = "AUDFIX6M", IndexIDs = new[] { index },
                    Gearing = 1, Strike = 0, Floor = floor, Cap = cap };
                leg.GenerateCashFlows(m.Schedule("AUDFIX6M", start, end));
                Trade bond = m.Load(new PowerCMSBond { ID = index + "F" + floor + "C" + cap, Type = "PowerCMSBond", Currency = "AUD", Notional = 100, TradeDate = today,
                    Maturity = end, ModelID = "BLACKSWPN", BondLeg = leg, BermudanCall = new BermudanClause { BermudanSchedule = new BermudanMonitoring[0] },
                    TargetRedemption = new TARNClause { TARNSchedule = new TARNMonitoring[0] },
                    DiscreteBarrier = new DiscreteBarrierClause { DirectionType = "Up", KnockType = "KO", BarrierSchedule = new DiscreteBarrierMonitoring[0] } });
                return bond.PV(today) / (100 * leg.CashFlowList.Single().Acc * bond.DiscountCurve().P(end));
            };
            foreach (var c in new[] { Tuple.Create("CMS5YONLY", "2", "2.5"), Tuple.Create("CMS5Y2Y", "0.25", "0.75") })
            {
                double low = coupon(c.Item1, c.Item2, "") + coupon(c.Item1, "", c.Item2);
                double high = coupon(c.Item1, c.Item3, "") + coupon(c.Item1, "", c.Item3);
                Assert.Equal(0.005, high - low, 6);
            }
        }

        // A down-and-out call struck below its barrier pays S - K on every path that survives, and
        // all of those end above the barrier: it is the call struck at the barrier plus B - K times
        // the discounted survival, one less the first-touch digital paid at expiry. Likewise an
        // up-and-out put struck above its barrier.
        [Fact]
        public void KnockOutStruckBeyondItsBarrierIsTheBarrierStrikeOnePlusADigital()
        {
            double T = 1.3, S0 = 100, r = 0.04, q = 0.01, sigma = 0.25;
            foreach (var c in new[] { Tuple.Create(90.0, 80.0, false), Tuple.Create(110.0, 120.0, true) })
            {
                double B = c.Item1, K = c.Item2;
                bool isUp = c.Item3, isCall = !isUp;
                double survival = Math.Exp(-r * T) - Black1AssetBarrier.FirstTouch(T, S0, B, 1, r, q, sigma, isUp, false);
                Assert.Equal(Black1AssetBarrier.Continuous(T, S0, B, B, r, q, sigma, isUp, false, isCall) + Math.Abs(B - K) * survival,
                    Black1AssetBarrier.Continuous(T, S0, B, K, r, q, sigma, isUp, false, isCall), 10);
            }
        }

        // Hull-White convexity of a 3M future a year out, with a 1% volatility: with no mean
        // reversion it is the Ho-Lee 0.5 sigma^2 t0 t1, a small mean reversion barely changes it and
        // 5% lowers it by a few percent.
        [Fact]
        public void HullWhiteFuturesConvexityFallsFromItsHoLeeLimit()
        {
            Date start = new Date("01/03/2022"), end = new Date("01/06/2022");
            var dayCounter = new DayCounter("Act/365");
            Func<double, double> convexity = a => 0.02 - FuturesConvexityFactory.Get("HullWhite", a, 0.01).EquivalentForward(0.02, start, end, 0.25, today, dayCounter);
            double hoLee = 0.5 * 0.01 * 0.01 * dayCounter.YearFraction(today, start) * dayCounter.YearFraction(today, end);
            Assert.Equal(hoLee, convexity(0.0), 15);
            Assert.InRange(hoLee - convexity(2e-4), 0.0, 1e-7);
            Assert.InRange(convexity(0.05), 0.9 * hoLee, hoLee);
        }

        // A convertible priced Analytic with Null is its straight bond; on the PDE with the
        // Default model and no conversion window it is the same bond per 100; with a conversion
        // ratio deep in the money it is worth at least the shares.
        [Fact]
        public void ConvertibleBondIsWorthItsStraightBondOrItsShares()
        {
            QuoteFactory.Create(new SpotEquity { ID = "EQ", Type = "SpotEquity", Currency = "AUD", DividendSchedule = new DividendFlow[0] }, m.Db);
            m.Db.AddQuote("EQ", today, 10.0);
            ModelFactory.Create(new DefaultModel { ID = "DEFAULT", Type = "Default", EquityID = "EQ", EquityVolatility = 0.3,
                DiscreteDividendType = "Piecewise", DefaultModelType = "Deterministic", DefaultIntensity = 0.0, JumpOnDefault = 0.0,
                GracePeriodType = "None", ModelNoticePeriod = "False" }, m.Db);
            MethodFactory.Create(new PDE1F { ID = "PDE", Type = "PDE1F", SpotMesh = 200, SchemeType = "Crank-Nicholson",
                UpPercentile = 0.9999, DownPercentile = 0.0001,
                TimeGrid = new GenericTimeGridBuilder { FineGridType = "Homogeneous", HomogeneousSteps = 200 } }, m.Db);

            Date end = new Date("01/03/2024");
            Func<string, double, string, string, Trade> convertible = (id, ratio, model, method) =>
            {
                var clauses = new ConvertibleClause
                {
                    Conversion = new ConversionClause { InitialRatio = ratio, CurrentRatio = ratio, ReceiveCoupon = "False", LastConversionType = "Optional",
                        Schedule = ratio > 0 ? new[] { new ConversionWindow { Start = today, End = end, Level = 0.0 } } : new ConversionWindow[0] },
                    Put = new PutClause { ReceiveCoupon = "False", Schedule = new PutWindow[0] },
                    Call = new CallClause { CallNotified = "False", GraceN = 20, GraceOutOfM = 30, NoticePeriod = 30, ReceiveCoupon = "False", Schedule = new CallWindow[0] }
                };
                QuoteFactory.Create(new ConvertibleFixBondQuote { ID = id + "Q", Type = "ConvertibleFixBond", Currency = "AUD", TradeDate = today, Maturity = end,
                    RecoveryRate = 0.4, Clauses = clauses, BondLeg = Fixed("AUD", 100, "Receive", 3.0, "AUDFIX6M", today, end, principal: true) }, m.Db);
                return m.Load(new ConvertibleFixBond { ID = id, Type = "ConvertibleFixBond", Currency = "AUD", Notional = 100, TradeDate = today, Maturity = end,
                    ModelID = model, MethodID = method, CBQuoteID = id + "Q", RecoveryRate = 0.4, CouponOnDefault = "False", Clauses = clauses,
                    BondLeg = Fixed("AUD", 100, "Receive", 3.0, "AUDFIX6M", today, end, principal: true) });
            };

            Trade analytic = convertible("CBA", 0.0, "NULL", "ANALYTIC");
            double pv = analytic.PV(today);
            YieldCurve aud = analytic.DiscountCurve();
            CashFlow[] flows = ((Bond)analytic).CashFlows();
            double straight = flows.Sum(cf => 3.0 * cf.Acc * aud.P(cf.Pay)) + 100 * aud.P(flows.Last().Pay);
            Assert.Equal(straight, pv, 8);

            Assert.Equal(straight, convertible("CBP", 0.0, "DEFAULT", "PDE").PV(today), 2);

            double withShares = convertible("CBC", 20.0, "DEFAULT", "PDE").PV(today);
            Assert.InRange(withShares, 200.0, 200.0 + straight);
        }

        // An NZD/AUD forward is the spot carried by the NZD and AUD discount factors; the
        // buyer of 1m NZD against 1.1m AUD gains 1m less 1.1m AUD at that forward, discounted in NZD.
        [Fact]
        public void FXForwardUsesSpotTimesDiscountFactorRatio()
        {
            Date end = new Date("01/03/2022");
            Trade fwd = m.Load(new FXForward { ID = "FXFWD", Type = "FXForward", Currency = "NZD", StrikeCurrency = "AUD", Notional = 1e6,
                StrikeCurrencyAmount = 1.1e6, Side = "Buy", TradeDate = today, Maturity = end });
            double pv = fwd.PV(today);

            double forward = PricingMarket.Spot * Nzd(end, today) / ((FXForward)fwd).FXIndex().CurrencyCurve().P(end);
            Assert.InRange(forward, 1.08, 1.09);
            Assert.Equal(Nzd(end, today) * (1e6 - 1.1e6 / forward), pv, 6);
            Assert.Equal(pv, ((FXForwardPricingReport)fwd.PricingReport()).TradeCurrencyLegPV + ((FXForwardPricingReport)fwd.PricingReport()).StrikeCurrencyLegPV, 6);

            // With both amounts in NZD there is no FX index: the two amounts net at 1, discounted in NZD.
            Trade nzdFwd = m.Load(new FXForward { ID = "FXFWDNZD", Type = "FXForward", Currency = "NZD", StrikeCurrency = "NZD", Notional = 1e6,
                StrikeCurrencyAmount = 1.1e6, Side = "Buy", TradeDate = today, Maturity = end });
            Assert.Equal(Nzd(end, today) * (1e6 - 1.1e6), nzdFwd.PV(today), 6);
        }

        // An FX call on a flat 10% surface is the Black price on the forward, in NZD per
        // NZD of notional.
        [Fact]
        public void FXOptionIsTheBlackFormulaOnTheForward()
        {
            foreach (string term in new[] { "1Y", "2Y" })
            {
                m.Db.AddQuote("NZDAUDVol" + term + "ATM", today, 10.0);
                foreach (string q in new[] { "RR25", "BF25", "RR10", "BF10" }) m.Db.AddQuote("NZDAUDVol" + term + q, today, 0.0);
            }
            var following = new BusinessDayConvention("Following");
            ImpliedVolatilityFactory.Create(new FXSurface { ID = "NZDAUDVOL", Type = "FX", ZeroSurfaceType = "FlatLinear",
                QuoteList = new[] { "1Y", "2Y" }, CurrencyPair = "NZD/AUD", SpotFXID = "NZDAUDSPOT",
                ATMSpotThreshold = new Period("1Y"), DeltaSpotThreshold = new Period("1Y"), BSD = following,
                SpotCalendars = new Calendars { "AU" }, ValueCalendars = new Calendars { "AU" }, SpotShift = new Period("0D"),
                BackwardShift1 = new Period("0D"), BackwardShift2 = new Period("0D") }, m.Db);
            ModelFactory.Create(new BlackSurface { ID = "BLACKFX", Type = "BlackSurface", VolatilitySurfaceID = "NZDAUDVOL" }, m.Db);

            Date expiry = new Date("01/03/2022"), delivery = new Date("03/03/2022");
            Trade option = m.Load(new FXOption { ID = "FXOPT", Type = "FXOption", Currency = "NZD", StrikeCurrency = "AUD", Notional = 1e6,
                Side = "Buy", OptionType = "Call", Strike = 1.10, TradeDate = today, Expiry = expiry, Maturity = delivery, ModelID = "BLACKFX" });
            double pv = option.PV(today);

            double forward = PricingMarket.Spot * Nzd(delivery, today) / ((FXOption)option).FXIndex().CurrencyCurve().P(delivery);
            double stDev = 0.1 * Math.Sqrt(new ModelDayCounter().YearFraction(today, expiry));
            Assert.Equal(1e6 * Nzd(delivery, today) * BlackCall(forward, 1.10, stDev) / forward, pv, 6);
            Assert.Equal(10.0, (double)((FXOptionPricingReport)option.PricingReport()).ImpliedVolatility, 8);
        }

        // A 5Y CDS paying the 100bp spread its credit curve was bootstrapped on is worth
        // nothing clean; dirty adds the premium accrued since the last IMM date, 71 days on Act/360.
        [Fact]
        public void CDSAtTheParSpreadIsWorthItsAccrued()
        {
            SchedulerFactory.Create(new IMMLegScheduler { ID = "CDSIMM", Type = "IMM", Tenor = new Period("3M"), EffShift = new Period("1D"),
                Roll = "Backward", BSD = new BusinessDayConvention("Following"), DayCount = new DayCounter("Act/360"), Calendars = new Calendars { "AU" },
                IMMDayOfMonth = 20, AccruedOnMaturity = true, Mode = "OnDefaultDate" }, m.Db);
            QuoteFactory.Create(new CreditSpread { ID = "CDS5Y", Type = "CreditSpread", Currency = "AUD", Term = new Period("5Y"),
                SchedulerID = "CDSIMM", RecoveryRate = 40 }, m.Db);
            m.Db.AddQuote("CDS5Y", today, 100.0);
            YieldCurveFactory.Create(new CreditCurve { ID = "CREDIT", Type = "Credit", Currency = "AUD", InterpolationType = "LinearZeroRate",
                MarketRateList = new[] { new MarketRate { ID = "CDS5Y", Include = true } }, MaxIter = 100, Accuracy = 1e-12, DiscCurveID = "AUD3M" }, m.Db);
            ModelFactory.Create(new Valuation.CDS.ISDACDS { ID = "ISDA", Type = "ISDACDS" }, m.Db);

            var imm = (IMMLegScheduler)SchedulerFactory.Get("CDSIMM", m.Db);
            Date end = imm.Maturity(today, new Period("5Y"));
            var leg = new CDSLeg { Currency = "AUD", Notional = 1e7, Side = "Pay", SchedulerID = "CDSIMM", Coupon = 100 };
            leg.GenerateCashFlows(imm.Schedule(today, end));
            Trade cds = m.Load(new CDS { ID = "CDS", Type = "CDS", Currency = "AUD", Notional = 1e7, TradeDate = today, Maturity = end,
                ModelID = "ISDA", DiscCurveID = "AUD3M", CreditCurveID = "CREDIT", RecoveryRate = 40, Leg = leg });
            cds.Calculate(today, imm.Advance(today, imm.EffShift));
            var report = (CDSPricingReport)cds.PricingReport();

            Assert.Equal(new Date("21/12/2020"), leg.CashFlowList[0].AccStart);
            double accrued = -1e7 * 0.01 * 71 / 360;
            Assert.Equal(accrued, (double)report.UnderlyingTotals[0].Accrued, 6);
            Assert.InRange((double)report.UnderlyingTotals[0].Clean, -1.0, 1.0);
            Assert.Equal((double)report.PV, (double)report.UnderlyingTotals[0].Clean + accrued, 6);
        }

        // A vanilla swap takes the Null model only, under Analytic: any other pair is refused when
        // the trade is loaded.
        [Fact]
        public void VanillaSwapRefusesAModelItsMethodDoesNotList()
        {
            var swap = m.Db.Get<FixFloatSwap>("SWAP5Y", ObjectCategory.Trades);
            swap.ID = "SWAP5YISDA";
            swap.ModelID = "ISDA2";
            ModelFactory.Create(new Valuation.CDS.ISDACDS { ID = "ISDA2", Type = "ISDACDS" }, m.Db);
            TradeFactory.Create(swap, m.Db);
            var ex = Assert.Throws<Exception>(() => TradeFactory.Get("SWAP5YISDA", m.Db));
            Assert.Equal("ISDACDS model  in Analytic not supported for vanilla swaps", ex.Message);
        }

        // Flows paying on or before settlement drop out and the rest is carried to settlement; a
        // settlement before the pricing date is refused.
        [Fact]
        public void SettlementDropsPaidFlowsAndCarriesValueForward()
        {
            Date start = new Date("01/12/2020"), end = new Date("01/12/2023");
            Trade bond = m.Load(new FixBond { ID = "BOND4S", Type = "FixBond", Currency = "AUD", Notional = 100, TradeDate = start, Maturity = end,
                BondLeg = Fixed("AUD", 100, "Receive", 4.0, "AUDFIX6M", start, end, principal: true) });
            YieldCurve aud = bond.DiscountCurve();
            CashFlow first = ((Bond)bond).CashFlows()[0];
            double atToday = bond.PV(today);

            bond.Calculate(today, first.Pay);
            double firstCoupon = 4.0 * first.Acc * aud.P(first.Pay);
            Assert.Equal((atToday - firstCoupon) / aud.P(first.Pay), (double)bond.PricingReport().PV, 8);

            var ex = Assert.Throws<Exception>(() => bond.Calculate(today, today - 1));
            Assert.Equal("Valuation date cannot be before market date", ex.Message);
        }

        // A floating coupon already fixed takes its rate from the index history on its fixing date,
        // accrues from it, and later coupons are projected.
        [Fact]
        public void FloatBondTakesAPastFixingFromTheIndexHistory()
        {
            Date start = new Date("01/02/2021"), end = new Date("01/02/2023");
            m.Db.AddQuote("AUDBBSW3M", start, 1.2);
            Trade bond = m.Load(new FloatBond { ID = "FRN", Type = "FloatBond", Currency = "AUD", Notional = 100, TradeDate = start, Maturity = end,
                BondLeg = Floating("AUD", 100, "Receive", 0, start, end, principal: true) });
            bond.Calculate(today, today);
            var report = (BondPricingReport)bond.PricingReport();

            Assert.Equal(100 * 0.012 * 28 / 365, (double)report.UnderlyingTotals.Accrued, 10);
            YieldCurve aud = bond.DiscountCurve();
            var index = (LiborIndex)((Bond)bond).Leg().Indexes()[0];
            CashFlow[] flows = ((Bond)bond).CashFlows();
            double dirty = 100 * 0.012 * flows[0].Acc * aud.P(flows[0].Pay)
                + flows.Skip(1).Sum(cf => 100 * index.Forward(cf.Fixing) * cf.Acc * aud.P(cf.Pay)) + 100 * aud.P(flows.Last().Pay);
            Assert.Equal(dirty, (double)report.PV, 8);
        }

        // An overnight period already running compounds the stored daily fixings of the index's
        // quote, the Friday one over the weekend, and projects the rest: the float leg is then
        // worth the growth so far less P(end), and accrues growth - 1.
        [Fact]
        public void RunningOISPeriodCompoundsThePastOvernightFixings()
        {
            QuoteFactory.Create(new CashRate { ID = "AONIARUN", Type = "CashRate", Currency = "AUD", Term = new Period("1D"), SchedulerID = "AUDBBSW3M" }, m.Db);
            IndexFactory.Create(new OvernightIndex { ID = "AONIARUNIDX", Type = "Overnight", QuoteID = "AONIARUN", ProjCurveID = "AUD3M" }, m.Db);
            m.Db.AddQuote("AONIARUN", new Date("24/02/2021"), 0.1);
            m.Db.AddQuote("AONIARUN", new Date("25/02/2021"), 0.2);
            m.Db.AddQuote("AONIARUN", new Date("26/02/2021"), 0.3);

            Date start = new Date("24/02/2021"), end = new Date("24/02/2024");
            var oiLeg = new OILeg { Currency = "AUD", Notional = 1e6, Side = "Pay", SchedulerID = "AUDFIX6M", IndexIDs = new[] { "AONIARUNIDX" } };
            oiLeg.GenerateCashFlows(m.Schedule("AUDFIX6M", start, end));
            Trade ois = m.Load(new OISwap { ID = "OISRUN", Type = "OISwap", Currency = "AUD", Notional = 1e6, TradeDate = start, Maturity = end,
                FirstLeg = Fixed("AUD", 1e6, "Receive", 0.5, "AUDFIX6M", start, end), SecondLeg = oiLeg });
            ois.Calculate(today, today);
            var report = (SwapPricingReport)ois.PricingReport();

            double growth = (1 + 0.001 / 365) * (1 + 0.002 / 365) * (1 + 0.003 * 3 / 365);
            YieldCurve aud = ois.DiscountCurve();
            double expected = 1e6 * (0.005 * Annuity(((Swap)ois).Leg1().CashFlows(), aud, today) - (growth - aud.P(oiLeg.CashFlowList.Last().AccEnd)));
            Assert.Equal(expected, (double)report.PV, 6);
            Assert.Equal(-1e6 * (growth - 1), (double)report.UnderlyingTotals[2].Accrued, 8);
            Assert.Equal(1e6 * 0.005 * 5 / 365, (double)report.UnderlyingTotals[1].Accrued, 8);
        }

        // An FX forward side other than buy or sell is refused when priced.
        [Fact]
        public void FXForwardRefusesAnUnknownSide()
        {
            Trade fwd = m.Load(new FXForward { ID = "FXFWDX", Type = "FXForward", Currency = "NZD", StrikeCurrency = "AUD", Notional = 1e6,
                StrikeCurrencyAmount = 1.1e6, Side = "Hold", TradeDate = today, Maturity = new Date("01/03/2022") });
            var ex = Assert.Throws<Exception>(() => fwd.PV(today));
            Assert.Equal("Invalid trade side in FX forward", ex.Message);
        }
    }
}
