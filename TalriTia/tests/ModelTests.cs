using System;
using System.Collections.Generic;
using System.Linq;
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using TalriTia.Valuation;
using Swaption = TalriTia.Trades.Swaption;
using SpotFXQuote = TalriTia.Market.Quotes.SpotFX;
using Xunit;

namespace TalriTia.Tests
{
    /// <summary>
    /// The sample database (AUD 3M curve on 01/03/2021) copied to a temporary folder, with an AUD
    /// swaption cube whose lognormal vols depend only on expiry, and the models and methods the
    /// tests share.
    /// </summary>
    public class ModelMarket : IDisposable
    {
        public readonly Date Today = new Date("01/03/2021");
        public readonly DataBaseXml Db;
        readonly DatabaseTests.SampleCopy sample = new DatabaseTests.SampleCopy();
        public static readonly string[] Expiries = { "1Y", "2Y", "3Y", "5Y" };
        // Vol in percent for each expiry, flat in tenor and strike.
        public static readonly double[] Vols = { 30, 28, 27, 25 };

        public ModelMarket()
        {
            Db = sample.Db;

            var strikes = new[] {
                new SwaptionStrike { ID = "M50", Type = "Relative", Value = -0.5 },
                new SwaptionStrike { ID = "ATM", Type = "ATM" },
                new SwaptionStrike { ID = "P50", Type = "Relative", Value = 0.5 } };
            string[] tenors = { "1Y", "5Y" };
            for (int e = 0; e < Expiries.Length; e++)
                foreach (string t in tenors)
                    foreach (var k in strikes)
                        Db.AddQuote("AUDSWPN" + Expiries[e] + t + k.ID, Today, Vols[e]);
            ImpliedVolatilityFactory.Create(new SwaptionCube
            {
                ID = "CUBE", Type = "Swaption", ZeroSurfaceType = "FlatLinear", Currency = "AUD", SchedulerID = "AUDIRS",
                SwapDiscCurveID = "AUD3M", SwapProjCurveID = "AUD3M", ExpiryList = Expiries, TenorList = tenors, StrikeList = strikes
            }, Db);

            // 5Y swap rate index on the sample's 5Y swap quote, and the same rate as a one-leg
            // CMS spread for the power legs.
            IndexFactory.Create(new CMSIndex { ID = "AUDCMS5Y", Type = "CMS", QuoteID = "AUDSWAP5Y", DiscCurveID = "AUD3M", ProjCurveID = "AUD3M" }, Db);
            IndexFactory.Create(new CMSSpreadIndex { ID = "AUDCMS5YONLY", Type = "CMSSpread", CMS1ID = "AUDCMS5Y", CMS2ID = "AUDCMS5Y", Coeff1 = 1, Coeff2 = 0 }, Db);
            ModelFactory.Create(new BlackSwaption { ID = "BLACK", Type = "BlackSwaption", CalibrateModel = true, VolatilityCubeID = "CUBE" }, Db);
            MethodFactory.Create(new PDE1F
            {
                ID = "PDE300", Type = "PDE1F", SpotMesh = 300, SchemeType = "Crank-Nicholson", UpPercentile = 0.99999, DownPercentile = 0.00001,
                TimeGrid = new GenericTimeGridBuilder { FineGridType = "Homogeneous", HomogeneousSteps = 150 }
            }, Db);

            // USD/AUD at 1.30 AUD per USD, a flat 0.5% USD zero curve against the sample's AUD
            // curve, and a smile quoted at 6M, 1Y and 2Y.
            var following = new BusinessDayConvention("Following");
            var au = new Calendars { "AU" };
            foreach (string y in new[] { "1", "10" })
            {
                QuoteFactory.Create(new ZeroRate { ID = "USDZ" + y + "Y", Type = "ZeroRate", Currency = "USD", Maturity = new Date("01/03/" + (2021 + int.Parse(y))) }, Db);
                Db.AddQuote("USDZ" + y + "Y", Today, 0.5);
            }
            YieldCurveFactory.Create(new ZeroRateCurve
            {
                ID = "USDZ", Type = "ZeroRate", Currency = "USD", InterpolationType = "LinearZeroRate",
                MarketRateList = new[] { new MarketRate { ID = "USDZ1Y", Include = true }, new MarketRate { ID = "USDZ10Y", Include = true } }
            }, Db);
            QuoteFactory.Create(new SpotFXQuote { ID = "USDAUDQUOTE", Type = "SpotFX", Currency = "AUD", BaseCurrency = "USD", SettlementTime = new Period("2D"), BSD = following, Calendars = au }, Db);
            Db.AddQuote("USDAUDQUOTE", Today, 1.30);
            IndexFactory.Create(new SpotFXIndex { ID = "USDAUD", Type = "SpotFX", QuoteID = "USDAUDQUOTE", CurrencyCurveID = "AUD3M", BaseCurrencyCurveID = "USDZ" }, Db);
            for (int e = 0; e < FXTerms.Length; e++)
            {
                Db.AddQuote("USDAUDVol" + FXTerms[e] + "ATM", Today, 10.0 + 0.5 * e);
                Db.AddQuote("USDAUDVol" + FXTerms[e] + "RR25", Today, -1.0);
                Db.AddQuote("USDAUDVol" + FXTerms[e] + "BF25", Today, 0.3);
                Db.AddQuote("USDAUDVol" + FXTerms[e] + "RR10", Today, -1.8);
                Db.AddQuote("USDAUDVol" + FXTerms[e] + "BF10", Today, 0.9);
            }
            ImpliedVolatilityFactory.Create(new FXSurface
            {
                ID = "FXVOL", Type = "FX", ZeroSurfaceType = "FlatSpline", QuoteList = FXTerms, CurrencyPair = "USD/AUD", SpotFXID = "USDAUD",
                ATMSpotThreshold = new Period("1Y"), DeltaSpotThreshold = new Period("1Y"), BSD = following, SpotCalendars = au, ValueCalendars = au,
                SpotShift = new Period("2D"), BackwardShift1 = new Period("0D"), BackwardShift2 = new Period("0D")
            }, Db);
            MethodFactory.Create(new MCEngine
            {
                ID = "MCHW", Type = "MonteCarlo", NumberSimulations = 20000, RandomNumberType = "MersenneTwister", PseudoRandomSeed = 7,
                BrownianPathType = "Incremental", LSMCSimulations = 5000, RegressionAlgorithm = "QR", PolynomialOrder = 2,
                TimeGrid = new GenericTimeGridBuilder { FineGridType = "Homogeneous", HomogeneousSteps = 120 }
            }, Db);
            MethodFactory.Create(new MCEngine
            {
                ID = "MC", Type = "MonteCarlo", NumberSimulations = 1 << 15, RandomNumberType = "Sobol", SobolDirection = "JoeKuoD5",
                BrownianPathType = "BrownianBridge", LSMCSimulations = 1000, RegressionAlgorithm = "QR", PolynomialOrder = 2,
                TimeGrid = new GenericTimeGridBuilder { FineGridType = "Homogeneous", HomogeneousSteps = 50 }
            }, Db);
        }

        public static readonly string[] FXTerms = { "6M", "1Y", "2Y" };

        /// <summary>
        /// Co-terminal calibration: every cube expiry before 01/03/2027 gives an ATM payer
        /// swaption ending on that date.
        /// </summary>
        public static T Target<T>(T config) where T : SRCalibrationConfiguration
        {
            config.CalibrationInstrumentType = "Swaptions";
            config.SwaptionCalibrationType = "TargetDate";
            config.TradeDate = "01/03/2027";
            return config;
        }

        public void Dispose() { sample.Dispose(); }
    }

    [CollectionDefinition("Models", DisableParallelization = true)]
    public class ModelCollection : ICollectionFixture<ModelMarket> { }

    [Collection("Models")]
    public class ModelTests
    {
        readonly ModelMarket m;

        public ModelTests(ModelMarket market)
        {
            m = market;
        }

        // Each expiry's sigma is bootstrapped so that the Jamshidian price of its
        // co-terminal swaption is the cube's Black price.
        [Fact]
        public void HullWhiteCalibratesToCoTerminalSwaptions()
        {
            ModelFactory.Create(new HullWhite
            {
                ID = "HWCAL", Type = "HullWhite", CalibrateModel = true, SwaptionCubeID = "CUBE",
                Calibrator = ModelMarket.Target(new HWCalibrationConfiguration { ParameterType = "FixedAS", FixedMeanReversion = 3 })
            }, m.Db);
            var hw = (HullWhite)ModelFactory.Get("HWCAL", m.Db, false);
            hw.SetCalculateAll(true);
            hw.SetMarketData(m.Today, m.Db);
            hw.Calibrate(m.Today);

            HWFittedExpiry[] fitted = hw.CalibrationReport().FittedExpiries;
            Assert.Equal(4, fitted.Length);
            for (int e = 0; e < fitted.Length; e++)
            {
                FittedOption option = fitted[e].FittedOptions.Single();
                Assert.Equal(new Date("01/03/2027"), option.Maturity);
                Assert.Equal(ModelMarket.Vols[e], option.MarketVolatility, 9);
                Assert.Equal(3.0, fitted[e].MeanReversion, 12);
                Assert.InRange((double)option.ModelPrice / option.MarketPrice - 1, -1e-3, 1e-3);
                Assert.InRange((double)option.VolatilityDifference, -0.05, 0.05);
            }
        }

        // The four CIR++ parameters are fitted together by differential evolution, within
        // the constraint 2 a theta > sigma^2 that keeps the rate positive; the fit is close but
        // not exact.
        [Fact]
        public void CIRCalibratesToCoTerminalSwaptions()
        {
            ModelFactory.Create(new CIR
            {
                ID = "CIRCAL", Type = "CIR", CalibrateModel = true, SwaptionCubeID = "CUBE", DiscretizationMethod = "Euler",
                Calibrator = ModelMarket.Target(new CIRCalibrationConfiguration { Optimizer = "DE", NumberIterations = 100, ChiSquareApproximation = true })
            }, m.Db);
            var cir = (CIR)ModelFactory.Get("CIRCAL", m.Db, false);
            cir.SetCalculateAll(true);
            cir.SetMarketData(m.Today, m.Db);
            cir.Calibrate(m.Today);

            CIRCalibrationReport report = cir.CalibrationReport();
            CIRParameters p = report.OptimumParameters;
            Assert.True(2 * p.A * p.Theta > p.Sigma * p.Sigma);
            Assert.Equal(4, report.FittedExpiries.Length);
            foreach (FittedExpiry expiry in report.FittedExpiries)
            {
                FittedOption option = expiry.FittedOptions.Single();
                Assert.InRange((double)option.ModelPrice / option.MarketPrice - 1, -0.01, 0.01);
                Assert.InRange((double)option.VolatilityDifference, -0.3, 0.3);
            }
        }

        // Each FX model calibrated to the USD/AUD surface prices a coupon paying the
        // one-year USD call above its forward (a PRDC coupon with Cf = Cd = 100%) by Monte Carlo
        // at the surface's at-the-money Black price.
        [Theory]
        [InlineData("BlackFX", 0.002)]
        [InlineData("DDFX", 0.01)]
        [InlineData("CEVFX", 0.01)]
        [InlineData("DupireFX", 0.01)]
        [InlineData("SABRFX", 0.01)]
        [InlineData("HestonFX", 0.01)]
        [InlineData("MertonFX", 0.01)]
        [InlineData("GenericFX", 0.02)]
        public void FXModelRepricesTheAtTheMoneyOption(string type, double tolerance)
        {
            Model model = FXModel(type);
            model.ID = type;
            model.Type = type;
            model.CalibrateModel = true;
            ((AssetModel)model).VolatilitySurfaceID = "FXVOL";
            ModelFactory.Create(model, m.Db);

            var surface = (FXSurface)ImpliedVolatilityFactory.Get("FXVOL", m.Db, false);
            surface.SetMarketData(m.Today, m.Db);
            surface.Calibrate(m.Today);
            surface.RetrieveCalibrationTarget(out _, out Date[] dates, out _, out _, out _);
            Date fixing = dates[1], pay = new Date("01/09/2022");
            double t = new ModelDayCounter().YearFraction(m.Today, fixing);
            double atm = BlackFormula.Price(1, 1, surface.Volatility(t, 1.0) * Math.Sqrt(t), true);

            var index = (SpotFXIndex)IndexFactory.Get("USDAUD", m.Db, false);
            index.SetMarketData(m.Today, m.Db);
            index.Calibrate(m.Today);
            var prdc = new PRDCLeg { Currency = "AUD", Notional = 100, Side = "Receive", SchedulerID = "AUDFIX6M", IndexIDs = new[] { "USDAUD" }, S0 = index.Forward(fixing), Cf = 100, Cd = 100, Floor = "0" };
            prdc.GenerateCashFlows(((LegScheduler)SchedulerFactory.Get("AUDFIX6M", m.Db)).Schedule(new Date("01/03/2022"), pay));
            PRDCCashFlow flow = prdc.CashFlowList.Single();
            flow.Fixing = fixing;
            var funding = new FundingLeg { Currency = "AUD", Notional = 0, Side = "Pay", SchedulerID = "AUDFLT3M", IndexIDs = new[] { "AUDBBSW3M" } };
            funding.GenerateCashFlows(((LegScheduler)SchedulerFactory.Get("AUDFLT3M", m.Db)).Schedule(new Date("01/03/2022"), pay));
            TradeFactory.Create(new PRDCSwap
            {
                ID = "PRDC" + type, Type = "PRDCSwap", CounterParty = "CCP", Currency = "AUD", Notional = 100, TradeDate = m.Today, Maturity = pay,
                ModelID = model.ID, MethodID = "MC", StructuringLeg = prdc, FundingLeg = funding,
                BermudanCall = new BermudanClause { BermudanSchedule = new BermudanMonitoring[0] },
                TargetRedemption = new TARNClause { TARNSchedule = new TARNMonitoring[0] },
                DiscreteBarrier = new DiscreteBarrierClause { DirectionType = "Up", KnockType = "KO", BarrierSchedule = new DiscreteBarrierMonitoring[0] }
            }, m.Db);
            Trade swap = TradeFactory.Get("PRDC" + type, m.Db, false);
            swap.SetMarketData(m.Today, m.Db);
            double pv = swap.PV(m.Today);

            double price = pv / (100 * flow.Acc * swap.DiscountCurve().P(flow.Pay));
            Assert.InRange(price / atm - 1, -tolerance, tolerance);
        }

        static Model FXModel(string type)
        {
            var dupire = new DupireFXCalibrationConfiguration
            {
                ZeroSurfaceType = "SABR", NumberStrikes = 41, LowPercentile = 0.001, HighPercentile = 0.999,
                TimeGrid = new TermStepGrid { WarmUpSteps = 10, ShortTermHorizon = 1, ShortTermSteps = 10, MidTermHorizon = 2, MidTermSteps = 10, LongTermSteps = 1 }
            };
            switch (type)
            {
                case "BlackFX": return new BlackFX { GivenParameterType = "Implied", DiscretizationScheme = "LogEuler" };
                case "DDFX": return new DDFX { GivenParameterType = "Implied", DiscretizationScheme = "LogEuler" };
                // The local vol is capped at Threshold times its lognormal level.
                case "CEVFX": return new CEVFX { GivenParameterType = "Implied", DiscretizationScheme = "LogEuler", Threshold = 10 };
                case "DupireFX": return new DupireFX { DiscretizationScheme = "LogEuler", Calibration = dupire };
                case "SABRFX": return new SABRFX { SpotDiscretization = "Euler" };
                case "HestonFX": return new HestonFX { SpotDiscretization = "Euler", VolatilityDiscretization = "QuadraticExponential" };
                case "GenericFX":
                    return new GenericFX
                    {
                        ModelType = "SABR", SpotDiscretization = "Euler", Calibration = new GenericFXCalibrationConfig
                        {
                            NumberSimulations = 4000, OptimizerIterations = 50, OptimizerTolerance = 1e-4, OptimizerDimension = "1D",
                            TimeGrid = new TermStepGrid { WarmUpSteps = 10, ShortTermHorizon = 1, ShortTermSteps = 10, MidTermHorizon = 2, MidTermSteps = 10, LongTermSteps = 1 }
                        }
                    };
                default: return new MertonFX { SpotDiscretization = "Euler" };
            }
        }

        // A HybridHeston model, with a 20% Heston FX volatility and rates that do not move, prices
        // by Monte Carlo a PRDC bond paying in AUD the USD/AUD rate fixed in a year (Cf = 100%,
        // S0 = 1, Cd = 0): the simulated rate averages to its forward, so the coupon is worth the
        // forward on its accrual, discounted on the AUD curve.
        [Fact]
        public void HybridHestonFXAveragesToItsForward()
        {
            foreach (string ccy in new[] { "AUD", "USD" })
                ModelFactory.Create(new HestonIR { ID = "HIR" + ccy, Type = "HestonIR", DiscretizationMethod = "Euler", UserParameters = new HestonIRParameters() }, m.Db);
            // FX volatility 20% times the root of a variance that starts at 1 and reverts to 1 at
            // speed 1 with a vol of vol of 0.5, at -50% correlation with the FX; the rest is zero.
            var heston = new HybridHestonParameters();
            double[] p = { 20, 1, 1, 0.5, -50, 0, 0, 0 };
            for (int i = 0; i < p.Length; i++) heston.Parameters[i].Value = p[i];
            ModelFactory.Create(new HybridHeston
            {
                ID = "HYBHESTON", Type = "HybridHeston", DiscretizationScheme = "Euler", VolatilityDiscretization = "Euler", UserParameters = heston,
                DomesticModelID = "HIRAUD", DomesticCurrency = "AUD", ForeignModelID = "HIRUSD", ForeignCurrency = "USD"
            }, m.Db);
            Date pay = new Date("01/09/2022");
            var prdc = new PRDCLeg { Currency = "AUD", Notional = 100, Side = "Receive", SchedulerID = "AUDFIX6M", IndexIDs = new[] { "USDAUD" }, S0 = 1, Cf = 100, Floor = "0" };
            prdc.GenerateCashFlows(((LegScheduler)SchedulerFactory.Get("AUDFIX6M", m.Db)).Schedule(new Date("01/03/2022"), pay));
            TradeFactory.Create(new PRDCBond
            {
                ID = "PRDCHESTON", Type = "PRDCBond", CounterParty = "CCP", Currency = "AUD", Notional = 100, TradeDate = m.Today, Maturity = pay,
                ModelID = "HYBHESTON", MethodID = "MC", BondLeg = prdc,
                BermudanCall = new BermudanClause { BermudanSchedule = new BermudanMonitoring[0] },
                TargetRedemption = new TARNClause { TARNSchedule = new TARNMonitoring[0] },
                DiscreteBarrier = new DiscreteBarrierClause { DirectionType = "Up", KnockType = "KO", BarrierSchedule = new DiscreteBarrierMonitoring[0] }
            }, m.Db);
            var bond = (PRDCBond)TradeFactory.Get("PRDCHESTON", m.Db, false);
            bond.SetMarketData(m.Today, m.Db);
            double pv = bond.PV(m.Today);

            CashFlow flow = bond.CashFlows().Single();
            double forward = bond.Leg().Indexes()[0].Forward(flow.Fixing);
            Assert.InRange(pv / (100 * flow.Acc * forward * bond.DiscountCurve().P(flow.Pay)) - 1, -0.005, 0.005);
        }

        // The premium of a European payer swaption is the Black price of the forward
        // swap rate on the annuity, both read off the curve along the fixed leg's schedule; the
        // trade matures with its 5Y swap, but the forward premium is discounted from expiry.
        [Fact]
        public void EuropeanSwaptionPremiumIsBlackOnTheAnnuity()
        {
            Date expiry = new Date("01/03/2022");
            TradeFactory.Create(new Swaption
            {
                ID = "SWPN", Type = "Swaption", CounterParty = "CCP", Currency = "AUD", Notional = 1e6, TradeDate = m.Today,
                Maturity = new Date("01/03/2027"), Expiry = expiry, Side = "Buy", OptionType = "Payer", Strike = 2.5, IndexID = "AUDCMS5Y",
                SettlementType = "Physical", ModelID = "BLACK", MethodID = "ANALYTIC"
            }, m.Db);
            Trade swaption = TradeFactory.Get("SWPN", m.Db, false);
            swaption.SetMarketData(m.Today, m.Db);
            swaption.SetCalculateAll(true);
            swaption.Calculate(m.Today, m.Today);
            var report = (SwaptionPricingReport)swaption.PricingReport();

            Annuity(expiry, out double annuity, out double forward);
            // The index projects each floating period on its own dates, so its forward differs
            // slightly from the one telescoped along the fixed leg.
            Assert.InRange((double)report.ForwardRate / 100 - forward, -1e-6, 1e-6);
            forward = (double)report.ForwardRate / 100;
            double black = BlackFormula.Price(forward, 0.025, 0.30 * Math.Sqrt(new ModelDayCounter().YearFraction(m.Today, expiry)), true);
            Assert.Equal(30.0, (double)report.ImpliedVolatility, 4);
            Assert.Equal(annuity / swaption.DiscountCurve().P(expiry), report.ForwardAnnuity, 8);
            Assert.Equal(annuity * black * 1e6, (double)report.PV, 4);
            Assert.Equal(annuity * black * 100, report.Premium, 8);
        }

        // A Bermudan receiver swaption into 5Y swaps, exercisable yearly for three years,
        // by PDE on a Hull-White model calibrated to swaptions ending on 01/03/2027. Alone, its
        // first exercise is a calibration target and prices at the cube's Black price; together
        // the exercises are worth more than the best of them and less than their sum.
        [Fact]
        public void BermudanSwaptionIsWorthAtLeastItsBestExercise()
        {
            ModelFactory.Create(new HullWhite
            {
                ID = "HWBERM", Type = "HullWhite", CalibrateModel = true, SwaptionCubeID = "CUBE",
                Calibrator = ModelMarket.Target(new HWCalibrationConfiguration { ParameterType = "FixedAS", FixedMeanReversion = 3 })
            }, m.Db);
            Date[] exercises = { new Date("01/03/2022"), new Date("01/03/2023"), new Date("01/03/2024") };
            Annuity(exercises[0], out double annuity, out double forward);

            double[] european = exercises.Select((d, i) => Bermudan("EURO" + i, d)).ToArray();
            double bermudan = Bermudan("BERM", exercises[2], exercises[0], exercises[1]);

            double vol = 0.30 * Math.Sqrt(new ModelDayCounter().YearFraction(m.Today, exercises[0]));
            Assert.InRange(european[0] / (100 * annuity * BlackFormula.Price(forward, forward, vol, false)) - 1, -1e-3, 1e-3);
            // The rates curve rises, so each receiver is worth about 1.3 and the right to choose
            // among them about 1.64.
            Assert.InRange(bermudan - european.Max(), 0.25, 0.4);
            Assert.True(bermudan < european.Sum());
            // Least squares Monte Carlo exercises a little below the optimum.
            double mc = Bermudan("BERMMC", exercises[2], "MCHW", exercises[0], exercises[1]);
            Assert.InRange(mc / bermudan, 0.97, 1.01);
            // A date monitored before today has passed, though it redeems after today.
            var past = new BermudanMonitoring { Include = true, Monitoring = new Date("01/02/2021"), Redemption = new Date("01/04/2021") };
            Assert.Equal(mc, Bermudan("BERMMCPAST", exercises[2], "MCHW", new[] { past }.Concat(Exercises(exercises[0], exercises[1]))));
        }

        // A flat 10% volatility and 0.5 skew from one month on bootstrap to the same flat local
        // volatility and skew: the short piece's variance is small but not negative.
        [Fact]
        public void DDCalibrationKeepsAFlatShortDatedSmile()
        {
            ParametricVolatilityFXCalibration.InstantaneousDD1F(new[] { 1 / 12.0, 1.0 }, new[] { 0.1, 0.1 }, new[] { 0.5, 0.5 },
                out double[] tGrid, out double[] sGrid, out double[] bGrid, new DDFXCalibrationReport());
            Assert.Equal(new[] { 0, 1 / 12.0, 1 }, tGrid);
            Assert.All(sGrid, s => Assert.Equal(0.1, s, 12));
            Assert.All(bGrid, b => Assert.Equal(0.5, b, 12));
        }

        // A 1% proportional dividend steps the spot from 100 to 99 at its fixing, from just before it
        // within the time tolerance; two on the same date step it to 98.
        [Theory]
        [InlineData("01/09/2021", 99.0)]
        [InlineData("01/06/2021", 98.0)]
        public void ProportionalDividendsScaleTheSpotAtTheirFixing(string second, double spot)
        {
            var flows = new[] { new Date("01/06/2021"), new Date(second) }.Select(d => new DividendFlow { Announcement = d, Payment = d, Value = 1.0 }).ToArray();
            var dividend = new ProportionalDividend(flows, 0.0, 100.0);
            dividend.SetDiscountCurve(PillarZeroCurveFactory.Get(new[] { new Date("01/03/2022") }, new[] { 1.0 }, m.Today, "LinearZeroRate"));
            dividend.SetTimes(m.Today, out double[] tFix, out _);
            double[] S = { 100.0 };
            dividend.ScaleSpot(ref S, tFix[0] - 1e-9);
            Assert.Equal(spot, S[0], 12);
        }

        // A unit paid in five years, rolled back month by month on the calibrated Hull-White
        // PDE grid, is worth the curve's discount factor.
        [Theory]
        [InlineData("Implicit")]
        [InlineData("Crank-Nicholson")]
        public void HullWhitePDEDiscountsAUnitOnTheCurve(string scheme)
        {
            var hw = CalibratedHullWhite("HWUNIT" + scheme, ModelMarket.Target(new HWCalibrationConfiguration { ParameterType = "FixedAS", FixedMeanReversion = 3 }));
            YieldCurve curve = YieldCurveFactory.Get("AUD3M", m.Db);
            curve.SetMarketData(m.Today, m.Db);
            curve.Calibrate(m.Today);
            var dc = new ModelDayCounter();
            PDEScheme1F pde = new PDE1F { SchemeType = scheme }.Scheme();
            int nx = 100;
            double[] x = hw.SpotGrid(5, nx, 0.00001, 0.99999, out double dx);
            pde.SetSize(nx, dx);
            double[] v = new double[nx + 1].Set(1.0);
            for (int k = 60; k >= 1; k--)
            {
                Date ds = m.Today + new Period((k - 1) + "M"), de = m.Today + new Period(k + "M");
                double df = curve.P(de) / curve.P(ds);
                double[] old = v.Copy();
                v[0] = old[0] * df;
                v[nx] = old[nx] * df;
                hw.ReducePDE1F(ref v, old, x, dc.YearFraction(m.Today, ds), dc.YearFraction(m.Today, de), -Math.Log(df), pde, 60 - k);
            }
            // x = 0 is the middle node.
            Assert.InRange(v[nx / 2] / curve.P(m.Today + new Period("60M")) - 1, -1e-3, 1e-3);
        }

        // A cash flow whose type is a number pays that coupon in percent, read with a decimal
        // point whatever the culture.
        [Fact]
        public void NumericCashFlowTypeIsAPercentCouponInAnyCulture()
        {
            var leg = new FixLeg { Currency = "AUD", Notional = 100, Side = "Receive", SchedulerID = "AUDFIX6M", Coupon = 3.0 };
            leg.GenerateCashFlows(((LegScheduler)SchedulerFactory.Get("AUDFIX6M", m.Db)).Schedule(new Date("01/03/2022"), new Date("01/09/2022")));
            CashFlow cf = leg.CashFlowList.Single();
            cf.Type = "2.5";
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(0.025, ModelFactory.Get("BLACK", m.Db, false).SetPayoffs(leg, new[] { cf }, m.Today)[0].MCCoupon(0.0), 12);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        // A power CMS coupon paying the 5Y swap rate above 1bp, fixed in a year and paid
        // six months later, replicated with the cube's swaptions. The rate it implies is the
        // forward swap rate plus the convexity of the linear swap rate model: with a flat
        // lognormal vol s, a * F^2 * (exp(s^2 T) - 1) / (a * F + b).
        [Fact]
        public void PowerCMSCouponByReplicationPaysTheConvexityAdjustedRate()
        {
            m.Db.Create(new ReplicationMethod
            {
                ID = "REPL", Type = "Replication", NumberStrikes = 100, Confidence = 0.9999, NumeraireRatioModel = "LSR", LinearType = "Pelsser"
            }, ObjectCategory.Methods);
            Trade swap = PowerCMS("PCMS", "BLACK", "REPL");
            double pv = swap.PV(m.Today);

            Date start = new Date("01/03/2022"), end = new Date("01/09/2022");
            PowerCashFlow flow = ((PowerCMSSwap)swap).StructuringLeg.CashFlowList.Single();
            YieldCurve curve = swap.DiscountCurve();
            double cms = pv / (100 * flow.Acc * curve.P(flow.Pay)) + 0.0001;
            var irs = (IRSScheduler)SchedulerFactory.Get("AUDIRS", m.Db);
            LegSchedule swapFix = irs.Schedule(1, start, irs.Maturity(start, new Period("5Y")));
            Annuity(start, out double annuity, out double forward);
            var index = (CMSIndex)IndexFactory.Get("AUDCMS5Y", m.Db, false);
            index.SetMarketData(m.Today, m.Db);
            index.Calibrate(m.Today);
            forward = index.Forward(start);
            double b = 1 / swapFix.Accrual.Sum();
            double a = (curve.P(end) / annuity - b) / forward;
            double t = new ModelDayCounter().YearFraction(m.Today, start);
            double convexity = a * forward * forward * (Math.Exp(0.09 * t) - 1) / (a * forward + b);
            Assert.InRange(cms - forward - convexity, -5e-7, 5e-7);
        }

        // Co-terminal instruments end on the last cube tenor before today + 4Y; an expiry whose
        // shortest swap already ends more than six months past that date is left out.
        [Fact]
        public void CoTerminalCalibrationFitsTheLastTenorBeforeTheEnd()
        {
            var config = ModelMarket.Target(new HWCalibrationConfiguration { ParameterType = "FixedAS", FixedMeanReversion = 3 });
            config.SwaptionCalibrationType = "CoTerminal";
            config.CoTerminal = new Period("4Y");
            HWFittedExpiry[] fitted = CalibratedHullWhite("HWCOTERM", config).CalibrationReport().FittedExpiries;

            Assert.Equal(new[] { "01/03/2022", "01/03/2023", "01/03/2024" }.Select(d => new Date(d)), fitted.Select(f => f.Expiry));
            Assert.Equal(new[] { "01/03/2023", "01/03/2024", "01/03/2025" }.Select(d => new Date(d)), fitted.Select(f => f.FittedOptions.Single().Maturity));
        }

        // A model calibrates again only when its cube does: a second call on the same data keeps
        // it; a cube quote shifted in place, as scenarios do, refits it.
        [Fact]
        public void HullWhiteRecalibratesOnlyWhenItsCubeChanges()
        {
            ModelFactory.Create(new HullWhite
            {
                ID = "HWAGAIN", Type = "HullWhite", CalibrateModel = true, SwaptionCubeID = "CUBE",
                Calibrator = ModelMarket.Target(new HWCalibrationConfiguration { ParameterType = "FixedAS", FixedMeanReversion = 3 })
            }, m.Db);
            var hw = (HullWhite)ModelFactory.Get("HWAGAIN", m.Db);
            hw.SetCalculateAll(true);
            hw.SetMarketData(m.Today, m.Db);
            hw.Calibrate(m.Today);
            int idx = hw.CalibrationIdx();
            HWCalibrationReport first = hw.CalibrationReport();

            hw.Calibrate(m.Today);
            Assert.False(hw.IsRecalibrated(idx));
            Assert.Same(first, hw.CalibrationReport());

            // The registered cube is the model's own; its 1Y x 5Y ATM quote is the first target.
            Market.Quotes.Swaption quote = ((VolatilityCube)ImpliedVolatilityFactory.Get("CUBE", m.Db)).Quotes()[1][0][1];
            try
            {
                quote.Update(0.35);
                hw.Calibrate(m.Today);
                Assert.True(hw.IsRecalibrated(idx));
                HWFittedExpiry refit = hw.CalibrationReport().FittedExpiries[0];
                Assert.Equal(35.0, refit.FittedOptions[0].MarketVolatility, 9);
                Assert.InRange(refit.Volatility / first.FittedExpiries[0].Volatility, 35 / 30.0 - 0.02, 35 / 30.0 + 0.02);
            }
            finally
            {
                quote.Revert();
            }
        }

        // Given "Original" SABR parameters, BlackSwaption divides alpha by F^(1 - beta) at each
        // expiry, so alpha = 0.3 * sqrt(F) with beta 0.5 and no vol of vol quotes about 30% at
        // the money: 0.3 * (1 + 0.25 / 24 * 0.09 * t) in Hagan's expansion.
        [Fact]
        public void BlackSwaptionRescalesOriginalSABRAlphaByTheForward()
        {
            var index = (CMSIndex)IndexFactory.Get("AUDCMS5Y", m.Db, false);
            index.SetMarketData(m.Today, m.Db);
            index.Calibrate(m.Today);
            var cdr = new Calendar(new[] { "AU" }.ToList());
            var bsd = new BusinessDayConvention("ModifiedFollowing");
            ModelFactory.Create(new BlackSwaption
            {
                ID = "SABRORIG", Type = "BlackSwaption", CalibrateModel = false, GivenParameterType = "Original",
                SchedulerID = "AUDIRS", SwapDiscCurveID = "AUD3M", SwapProjCurveID = "AUD3M", Calendars = new Calendars { "AU" }, BSD = bsd,
                Parameters = new[] { "1Y", "2Y" }.Select(e => new CubeParameter
                {
                    Expiry = new Period(e), Tenor = new Period("5Y"), P1 = 0.3 * Math.Sqrt(index.Forward(cdr.Advance(m.Today, new Period(e), bsd, false))), P2 = 0.5, P3 = 0, P4 = 0
                }).ToArray()
            }, m.Db);
            var model = (BlackSwaption)ModelFactory.Get("SABRORIG", m.Db, false);
            model.SetMarketData(m.Today, m.Db);
            model.Calibrate(m.Today);

            Date expiry = new Date("01/03/2022");
            double t = new ModelDayCounter().YearFraction(m.Today, expiry);
            Assert.Equal(0.3 * (1 + 0.25 / 24 * 0.09 * t), model.BlackVolatility(index, m.Today, expiry, index.Maturity(expiry), index.Forward(expiry)), 6);
        }

        // Paths the models refuse: no Heston IR calibration, no Dupire or generic FX model
        // without one, no Hull-White fit other than a fixed mean reversion, no curve positivity
        // check in CIR, and no replication on a model without swaption prices.
        [Theory]
        [InlineData("HestonIR", "Calibration not implemented for Heston IR")]
        [InlineData("DupireFX", "Dupire model cannot be used without calibration")]
        [InlineData("GenericFX", "Generic FX model must be calibrated")]
        [InlineData("HullWhite", "Calibration not supported for parameter type: FreeAS")]
        [InlineData("CIR", "Enforcement of positivity of curve not supported")]
        [InlineData("Replication", "Invalid model for CMS replication")]
        public void UnsupportedModelUseThrows(string type, string message)
        {
            string id = "NO" + type;
            Exception e = Assert.ThrowsAny<Exception>(() =>
            {
                switch (type)
                {
                    case "HestonIR":
                        ModelFactory.Create(new HestonIR { ID = id, Type = type, CalibrateModel = true, SwaptionCubeID = "CUBE" }, m.Db);
                        break;
                    case "DupireFX":
                        ModelFactory.Create(new DupireFX { ID = id, Type = type, DiscretizationScheme = "LogEuler" }, m.Db);
                        break;
                    case "GenericFX":
                        ModelFactory.Create(new GenericFX { ID = id, Type = type, ModelType = "SABR", SpotDiscretization = "Euler" }, m.Db);
                        break;
                    case "HullWhite":
                        ModelFactory.Create(new HullWhite
                        {
                            ID = id, Type = type, CalibrateModel = true, SwaptionCubeID = "CUBE",
                            Calibrator = ModelMarket.Target(new HWCalibrationConfiguration { ParameterType = "FreeAS" })
                        }, m.Db);
                        break;
                    case "CIR":
                        ModelFactory.Create(new CIR
                        {
                            ID = id, Type = type, CalibrateModel = true, SwaptionCubeID = "CUBE", DiscretizationMethod = "Euler",
                            Calibrator = ModelMarket.Target(new CIRCalibrationConfiguration { Optimizer = "DE", NumberIterations = 1, CheckPositivity = true })
                        }, m.Db);
                        break;
                    default:
                        // Hull-White is listed for power CMS replication, but replication needs
                        // swaption prices from the model.
                        m.Db.Create(new ReplicationMethod
                        {
                            ID = "REPLHW", Type = "Replication", NumberStrikes = 10, Confidence = 0.99, NumeraireRatioModel = "LSR", LinearType = "Pelsser"
                        }, ObjectCategory.Methods);
                        ModelFactory.Create(new HullWhite
                        {
                            ID = id, Type = "HullWhite", CalibrateModel = false, Parameters = new[] { new HWPillar { T = 0, A = 3, S = 1 } }
                        }, m.Db);
                        Trade swap = PowerCMS("PCMSHW", id, "REPLHW");
                        swap.PV(m.Today);
                        return;
                }
                Model model = ModelFactory.Get(id, m.Db, false);
                model.SetMarketData(m.Today, m.Db);
                model.Calibrate(m.Today);
            });
            Assert.Equal(message, e.Message);
        }

        HullWhite CalibratedHullWhite(string id, HWCalibrationConfiguration config)
        {
            ModelFactory.Create(new HullWhite { ID = id, Type = "HullWhite", CalibrateModel = true, SwaptionCubeID = "CUBE", Calibrator = config }, m.Db);
            var hw = (HullWhite)ModelFactory.Get(id, m.Db, false);
            hw.SetCalculateAll(true);
            hw.SetMarketData(m.Today, m.Db);
            hw.Calibrate(m.Today);
            return hw;
        }

        /// <summary>
        /// Power CMS swap on 100 receiving the 5Y swap rate less 1bp, floored at zero, for the
        /// six months from 01/03/2022; its floating leg has no notional.
        /// </summary>
        Trade PowerCMS(string id, string modelID, string methodID)
        {
            Date start = new Date("01/03/2022"), end = new Date("01/09/2022");
            var power = new PowerLeg { Currency = "AUD", Notional = 100, Side = "Receive", SchedulerID = "AUDFIX6M", IndexIDs = new[] { "AUDCMS5YONLY" }, Gearing = 1, Strike = -0.01, Floor = "0" };
            power.GenerateCashFlows(((LegScheduler)SchedulerFactory.Get("AUDFIX6M", m.Db)).Schedule(start, end));
            var funding = new FundingLeg { Currency = "AUD", Notional = 0, Side = "Pay", SchedulerID = "AUDFLT3M", IndexIDs = new[] { "AUDBBSW3M" } };
            funding.GenerateCashFlows(((LegScheduler)SchedulerFactory.Get("AUDFLT3M", m.Db)).Schedule(start, end));
            TradeFactory.Create(new PowerCMSSwap
            {
                ID = id, Type = "PowerCMSSwap", CounterParty = "CCP", Currency = "AUD", Notional = 100, TradeDate = m.Today, Maturity = end,
                ModelID = modelID, MethodID = methodID, StructuringLeg = power, FundingLeg = funding,
                BermudanCall = new BermudanClause { BermudanSchedule = new BermudanMonitoring[0] },
                TargetRedemption = new TARNClause { TARNSchedule = new TARNMonitoring[0] },
                DiscreteBarrier = new DiscreteBarrierClause { DirectionType = "Up", KnockType = "KO", BarrierSchedule = new DiscreteBarrierMonitoring[0] }
            }, m.Db);
            Trade swap = TradeFactory.Get(id, m.Db, false);
            swap.SetMarketData(m.Today, m.Db);
            return swap;
        }

        /// <summary>
        /// Receiver Bermudan swaption on 100 into 5Y swaps at the 1Y x 5Y forward, priced by PDE on
        /// the calibrated Hull-White model; with no dates it is the European at expiry.
        /// </summary>
        double Bermudan(string id, Date expiry, params Date[] earlier)
        {
            return Bermudan(id, expiry, "PDE300", earlier);
        }

        double Bermudan(string id, Date expiry, string methodID, params Date[] earlier)
        {
            return Bermudan(id, expiry, methodID, Exercises(earlier));
        }

        static IEnumerable<BermudanMonitoring> Exercises(params Date[] dates)
        {
            return dates.Select(d => new BermudanMonitoring { Include = true, Monitoring = d, Redemption = d });
        }

        double Bermudan(string id, Date expiry, string methodID, IEnumerable<BermudanMonitoring> schedule)
        {
            Annuity(new Date("01/03/2022"), out double annuity, out double forward);
            TradeFactory.Create(new BermudanSwaption
            {
                ID = id, Type = "BermudanSwaption", CounterParty = "CCP", Currency = "AUD", Notional = 100, TradeDate = m.Today,
                Maturity = expiry, Expiry = expiry, Side = "Buy", OptionType = "Receiver", Strike = forward * 100, TradeDiscCurveID = "AUD3M",
                IndexID = "AUDCMS5Y", SettlementType = "Physical", ModelID = "HWBERM", MethodID = methodID,
                BermudanSchedule = schedule.ToArray()
            }, m.Db);
            Trade trade = TradeFactory.Get(id, m.Db, false);
            trade.SetMarketData(m.Today, m.Db);
            return trade.PV(m.Today);
        }

        /// <summary>
        /// Annuity of the 5Y fixed leg starting on a date, and its forward swap rate on the
        /// single AUD3M curve.
        /// </summary>
        void Annuity(Date start, out double annuity, out double forward)
        {
            var irs = (IRSScheduler)SchedulerFactory.Get("AUDIRS", m.Db);
            YieldCurve curve = YieldCurveFactory.Get("AUD3M", m.Db);
            curve.SetMarketData(m.Today, m.Db);
            curve.Calibrate(m.Today);
            LegSchedule fix = irs.Schedule(1, start, irs.Maturity(start, new Period("5Y")));
            annuity = fix.Accrual.Select((acc, i) => acc * curve.P(fix.Pay[i])).Sum();
            forward = (curve.P(fix.AccrualStart[0]) - curve.P(fix.Pay.Last())) / annuity;
        }
    }
}
