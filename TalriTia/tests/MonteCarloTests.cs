using System;
using System.IO;
using System.Linq;
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Processes;
using TalriTia.Trades;
using TalriTia.Valuation;
using Xunit;

namespace TalriTia.Tests
{
    /// <summary>
    /// A flat 3% USD market (zero-rate curve, 6M Libor), a Hull-White model, eight Monte Carlo
    /// methods that differ only in their seed and a PDE method, written once into a temporary
    /// DataBaseXml folder.
    /// </summary>
    public class MonteCarloMarket : IDisposable
    {
        public readonly Date Today = new Date("28/09/2012");
        public readonly DataBaseXml Db = new DataBaseXml(Path.Combine(Path.GetTempPath(), "talritia-mc-" + Guid.NewGuid().ToString("N")));

        public MonteCarloMarket()
        {
            var calendars = new Calendars { "AU" };
            var bsd = new BusinessDayConvention("ModifiedFollowing");
            foreach (var pillar in new[] { "USDFLAT1Y|28/09/2013", "USDFLAT10Y|28/09/2022" })
            {
                var p = pillar.Split('|');
                QuoteFactory.Create(new ZeroRate { ID = p[0], Type = "ZeroRate", Currency = "USD", Maturity = new Date(p[1]) }, Db);
                Db.AddQuote(p[0], Today, 3.0);
            }
            YieldCurveFactory.Create(new ZeroRateCurve
            {
                ID = "USDFLAT", Type = "ZeroRate", Currency = "USD", InterpolationType = "LinearZeroRate",
                MarketRateList = new[] { new MarketRate { ID = "USDFLAT1Y", Include = true }, new MarketRate { ID = "USDFLAT10Y", Include = true } }
            }, Db);
            Db.UploadCSAMap(new CSAMap
            {
                Map = new[] { new CurrencyCSACurveMap { Currency = "USD", Map = new[] { new CSACurveMap { CSA = "USDCSA", CurveID = "USDFLAT" } } } }
            });
            CounterpartyFactory.Create(new ClearingHouse { ID = "USDCCP", Type = "ClearingHouse", Currency = "USD" }, Db);

            SchedulerFactory.Create(new IndexScheduler
            {
                ID = "USDL6MIDX", Type = "Libor", EffShift = new Period("0D"), BSD = bsd, DayCount = new DayCounter("Act/360"), Calendars = calendars
            }, Db);
            QuoteFactory.Create(new CashRate { ID = "USDL6M", Type = "CashRate", Currency = "USD", Term = new Period("6M"), SchedulerID = "USDL6MIDX" }, Db);
            Db.AddQuote("USDL6M", Today, 3.0);
            IndexFactory.Create(new LiborIndex { ID = "USDLIBOR6M", Type = "Libor", QuoteID = "USDL6M", ProjCurveID = "USDFLAT" }, Db);
            SchedulerFactory.Create(new StandardLegScheduler
            {
                ID = "USDLEG6M", Type = "Standard", Tenor = new Period("6M"), EffShift = new Period("0D"), Roll = "Backward", BSD = bsd,
                DayCount = new DayCounter("Act/360"), Calendars = calendars, PayDelay = new Period("0D"), FixingTerm = new Period("0D")
            }, Db);

            // Mean reversion 3% and volatility 1%, not calibrated.
            ModelFactory.Create(new HullWhite
            {
                ID = "HW", Type = "HullWhite", CalibrateModel = false,
                Parameters = new[] { new HWPillar { T = 0, A = 3, S = 1 }, new HWPillar { T = 30, A = 3, S = 1 } }
            }, Db);
            for (int seed = 1; seed <= 8; seed++)
            {
                MethodFactory.Create(new MCEngine
                {
                    ID = "MC" + seed, Type = "MonteCarlo", NumberSimulations = 10000, RandomNumberType = "MersenneTwister",
                    PseudoRandomSeed = seed, BrownianPathType = "Incremental", LSMCSimulations = 2000, RegressionAlgorithm = "QR",
                    PolynomialOrder = 2, TimeGrid = new GenericTimeGridBuilder { FineGridType = "Homogeneous", HomogeneousSteps = 50 }
                }, Db);
            }
            MethodFactory.Create(new PDE1F
            {
                ID = "PDE200", Type = "PDE1F", SpotMesh = 200, SchemeType = "Crank-Nicholson", UpPercentile = 0.9999, DownPercentile = 0.0001,
                TimeGrid = new GenericTimeGridBuilder { FineGridType = "Homogeneous", HomogeneousSteps = 200 }
            }, Db);
        }

        /// <summary>
        /// Five-year swap receiving 3% fixed against paying 6M Libor, both semi-annual on 100 with
        /// the same schedule. When callable, the receiver may cancel it at the start of each period
        /// from the third on. Written to the database and loaded back with its market data.
        /// </summary>
        public Trade Swap(string id, string methodID, bool callable, Action<BermudanSwap> edit = null)
        {
            var schedule = ((LegScheduler)SchedulerFactory.Get("USDLEG6M", Db)).Schedule(Today, new Date("28/09/2017"));
            var fix = new FixLeg { Currency = "USD", Notional = 100, Side = "Receive", SchedulerID = "USDLEG6M", Coupon = 3.0 };
            fix.GenerateCashFlows(schedule);
            var flt = new FundingLeg { Currency = "USD", Notional = 100, Side = "Pay", SchedulerID = "USDLEG6M", IndexIDs = new[] { "USDLIBOR6M" } };
            flt.GenerateCashFlows(schedule);
            var calls = fix.CashFlowList.Skip(2).Where(cf => callable)
                .Select(cf => new BermudanMonitoring { Include = true, Monitoring = cf.Fixing, Redemption = cf.AccStart });
            var swap = new BermudanSwap
            {
                ID = id, Type = "BermudanSwap", CounterParty = "USDCCP", Currency = "USD", Notional = 100, TradeDate = Today,
                Maturity = new Date("28/09/2017"), ModelID = "HW", MethodID = methodID, StructuringLeg = fix, FundingLeg = flt,
                BermudanCall = new BermudanClause { CallerSide = "Receiver", BermudanSchedule = calls.ToArray() },
                TargetRedemption = new TARNClause { TARNSchedule = new TARNMonitoring[0] },
                DiscreteBarrier = new DiscreteBarrierClause { DirectionType = "Up", KnockType = "KO", BarrierSchedule = new DiscreteBarrierMonitoring[0] }
            };
            edit?.Invoke(swap);
            TradeFactory.Create(swap, Db);

            Trade trade = TradeFactory.Get(id, Db);
            trade.SetMarketData(Today, Db);
            return trade;
        }

        public void Dispose()
        {
            Directory.Delete(Db.RootPath, true);
        }
    }

    public class MonteCarloTests : IClassFixture<MonteCarloMarket>
    {
        readonly MonteCarloMarket m;

        public MonteCarloTests(MonteCarloMarket market)
        {
            m = market;
        }

        [Fact]
        public void BermudanSwapByMonteCarloAgreesWithPDE()
        {
            double pde = m.Swap("BERMPDE", "PDE200", true).PV(m.Today);
            double[] mc = Enumerable.Range(1, 8).Select(seed => m.Swap("BERMMC" + seed, "MC" + seed, true).PV(m.Today)).ToArray();

            double mean = mc.Average();
            double error = Math.Sqrt(mc.Sum(x => (x - mean) * (x - mean)) / (mc.Length - 1) / mc.Length);
            // The option to cancel is worth about 1.6 on top of a swap near zero.
            Assert.InRange(pde, 1.5, 1.8);
            Assert.InRange(mean, pde - 3 * error, pde + 3 * error);
        }

        [Fact]
        public void KnockedOutSwapStopsPayingAndRedeemsAtTheBarrier()
        {
            Date knock = null;
            Trade trade = m.Swap("KNOCK", "MC1", false, s =>
            {
                // Up-and-out at -100% on Libor, so every path knocks out at two years.
                knock = s.StructuringLeg.CashFlowList[4].Fixing;
                s.DiscreteBarrier = new DiscreteBarrierClause
                {
                    IndexID = "USDLIBOR6M", DirectionType = "Up", KnockType = "KO",
                    BarrierSchedule = new[] { new DiscreteBarrierMonitoring { Include = true, Monitoring = knock, Redemption = knock, Level = -1 } }
                };
                s.IncludeRedemptionPrincipal = true;
                s.RedemptionPrincipalLeg1 = new PrincipalPayment { Amount = 100, Currency = "USD" };
                s.RedemptionPrincipalLeg2 = new PrincipalPayment { Amount = 100, Currency = "USD" };
            });
            var report = Price(trade);

            // Flows fixing up to the knock date (the first five) are paid; each leg's principal
            // is paid with the flow due on the knock date (the fourth).
            AssertPaidUpTo(report, 4, 3, 100 * trade.DiscountCurve().P(knock));
        }

        // Up-and-in at -100% on Libor, so every path knocks in at two years: flows fixing after
        // the knock date are paid, the trade runs to maturity and no principal is redeemed early,
        // for a swap as for a bond on its fixed leg.
        [Fact]
        public void KnockedInSwapAndBondPayFromTheBarrierToMaturity()
        {
            DiscreteBarrierClause knockIn = null;
            PrincipalPayment principal = new PrincipalPayment { Amount = 100, Currency = "USD" };
            var swap = (BermudanSwap)m.Swap("KNOCKIN", "MC1", false, s =>
            {
                Date knock = s.StructuringLeg.CashFlowList[4].Fixing;
                knockIn = new DiscreteBarrierClause
                {
                    IndexID = "USDLIBOR6M", DirectionType = "Up", KnockType = "IN",
                    BarrierSchedule = new[] { new DiscreteBarrierMonitoring { Include = true, Monitoring = knock, Redemption = knock, Level = -1 } }
                };
                s.DiscreteBarrier = knockIn;
                s.IncludeRedemptionPrincipal = true;
                s.RedemptionPrincipalLeg1 = principal;
                s.RedemptionPrincipalLeg2 = principal;
            });
            var report = Price(swap, 0.0);
            AssertPaidUpTo(report, 4, -1, 0.0, knockIn: true);

            TradeFactory.Create(new BermudanBond
            {
                ID = "KNOCKINBOND", Type = "BermudanBond", CounterParty = "USDCCP", Currency = "USD", Notional = 100, TradeDate = m.Today, Maturity = swap.Maturity,
                ModelID = "HW", MethodID = "MC1", BondLeg = swap.StructuringLeg, DiscreteBarrier = knockIn,
                IncludeRedemptionPrincipal = true, RedemptionPrincipalLeg = principal,
                BermudanCall = new BermudanClause { BermudanSchedule = new BermudanMonitoring[0] }, TargetRedemption = new TARNClause { TARNSchedule = new TARNMonitoring[0] }
            }, m.Db);
            Trade bond = TradeFactory.Get("KNOCKINBOND", m.Db);
            bond.SetMarketData(m.Today, m.Db);
            Assert.Equal(report.ExoticLeg1CashFlows.Sum(cf => (double)cf.PV), bond.PV(m.Today), 0.05);
        }

        [Fact]
        public void TargetOnFixedLegEndsBothLegs()
        {
            Trade trade = m.Swap("TARN", "MC1", false, s =>
            {
                // Fixed coupons of about 1.5 on 100 reach the 4% target with the third one.
                s.TargetRedemption = new TARNClause
                {
                    TARNLimit = 4,
                    TARNSchedule = s.StructuringLeg.CashFlowList.Skip(1).Select(cf => new TARNMonitoring { Include = true, Determination = cf.Fixing }).ToArray()
                };
            });

            AssertPaidUpTo(Price(trade), 2, -1, 0.0);
        }

        [Fact]
        public void CallableSwapWithABarrierThatNeverTriggersPricesAsWithout()
        {
            double plain = m.Swap("CALL", "MC1", true).PV(m.Today);
            double barrier = m.Swap("CALLKO", "MC1", true, s =>
            {
                // Up-and-out at 100% on Libor: never reached, so the call alone decides.
                var d = s.StructuringLeg.CashFlowList[4].Fixing;
                s.DiscreteBarrier = new DiscreteBarrierClause
                {
                    IndexID = "USDLIBOR6M", DirectionType = "Up", KnockType = "KO",
                    BarrierSchedule = new[] { new DiscreteBarrierMonitoring { Include = true, Monitoring = d, Redemption = d, Level = 1 } }
                };
            }).PV(m.Today);

            Assert.Equal(plain, barrier, 1e-9);
        }

        // A method drawing L'Ecuyer numbers after skipping the first thousand prices the callable
        // swap as the PDE does.
        [Fact]
        public void LecuyerWithASkipPricesTheCallableSwap()
        {
            MethodFactory.Create(new MCEngine
            {
                ID = "MCLEC", Type = "MonteCarlo", NumberSimulations = 10000, RandomNumberType = "Lecuyer", PseudoRandomSeed = 1,
                PseudoRandomSkip = 1000, BrownianPathType = "Incremental", LSMCSimulations = 2000, RegressionAlgorithm = "QR",
                PolynomialOrder = 2, TimeGrid = new GenericTimeGridBuilder { FineGridType = "Homogeneous", HomogeneousSteps = 50 }
            }, m.Db);

            double pde = m.Swap("LECPDE", "PDE200", true).PV(m.Today);
            Assert.Equal(pde, m.Swap("LECMC", "MCLEC", true).PV(m.Today), 0.1);
        }

        // Four 6M Libors from today with zero volatility keep their t=0 forwards on the flat
        // curve, so the numeraire is exp(-r (T - t)) to the last accrual end T, on and between
        // grid times.
        [Fact]
        public void LiborMarketNumeraireDiscountsToTheLastAccrualEnd()
        {
            YieldCurve curve = YieldCurveFactory.Get("USDFLAT", m.Db);
            curve.SetMarketData(m.Today, m.Db);
            curve.Calibrate(m.Today);
            Date[] dates = Enumerable.Range(0, 5).Select(i => m.Today + new Period(6 * i + "M")).ToArray();
            var schedule = new IndexSchedule { Fixing = dates.Take(4).ToArray(), AccrualStart = dates.Take(4).ToArray(),
                AccrualEnd = dates.Skip(1).ToArray(), Accrual = new double[4].Select(_ => 0.5).ToArray() };
            double[][] identity = Enumerable.Range(0, 4).Select(i => Enumerable.Range(0, 4).Select(j => i == j ? 1.0 : 0.0).ToArray()).ToArray();
            var process = new BGMProcess(m.Today, schedule, curve, Enumerable.Range(0, 4).Select(i => new double[4]).ToArray(), identity);
            double[] grid = dates.Take(4).Select(d => new ModelDayCounter().YearFraction(m.Today, d)).ToArray();
            process.SetDiscretizationGrid(grid);
            var bm = new MultipleBrownianPath("Incremental", 4);
            bm.SetTimeGrid(grid);
            process.BuildMonteCarloPath(new double[12].Select(_ => 0.5).ToArray(), bm);

            double tMax = process.TMax(), r = -Math.Log(curve.P(dates[4])) / tMax;
            foreach (double t in new[] { 0.0, 0.25, grid[1], 1.2 })
                Assert.Equal(Math.Exp(-r * (tMax - t)), process.Numeraire(t), 9);
        }

        // A CIR step from zero with sigma^2 / (2 a theta) = 6.25 samples the exponential branch,
        // which puts its mass z = 0.72 at zero: a shock with N(dW / sqrt(dt)) = 0.16 leaves the
        // state at zero.
        [Fact]
        public void CIRStepBelowTheMassAtZeroStaysAtZero()
        {
            var process = new CIR1FProcess("QuadraticExponential", new CIRVolatility(new CIRParameters { A = 0.5, Theta = 0.04, Sigma = 0.5, X0 = 0.0 }));
            process.SetDiscretizationGrid(new[] { 0.0, 0.25 });
            double xe = 0.0, incDrift = 0.0;
            process.Increment(0.25, -0.5, 0.0, false, 0.0, 0.0, 1, ref xe, ref incDrift);
            Assert.Equal(0.0, xe + CIRppFormulas.F(0.25, 0.5, 0.04, 0.5, 0.0), 12);
        }

        private SwapPricingReport Price(Trade trade, double earlyRedemption = 100.0)
        {
            trade.SetCalculateAll(true);
            trade.Calculate(m.Today, m.Today);
            var report = (SwapPricingReport)trade.PricingReport();
            Assert.Equal(earlyRedemption, (double)report.EarlyRedemptionProbability);
            return report;
        }

        /// <summary>
        /// Both legs share one schedule: flows up to index last keep their underlying value, later
        /// ones are cancelled (the reverse when knocked in), and the flow at index redeemed also
        /// pays the principal (receiver +, payer -).
        /// </summary>
        private static void AssertPaidUpTo(SwapPricingReport report, int last, int redeemed, double principal, bool knockIn = false)
        {
            var legs = new[] { (report.UnderlyingLeg1CashFlows, report.ExoticLeg1CashFlows, 1.0), (report.UnderlyingLeg2CashFlows, report.ExoticLeg2CashFlows, -1.0) };
            foreach (var (underlying, exotic, sign) in legs)
            {
                Assert.Equal(10, exotic.Length);
                for (int i = 0; i < exotic.Length; i++)
                {
                    double expected = (i <= last != knockIn ? (double)underlying[i].PV : 0.0) + (i == redeemed ? sign * principal : 0.0);
                    Assert.Equal(expected, (double)exotic[i].PV, 0.05);
                }
            }
        }
    }
}
