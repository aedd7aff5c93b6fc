using System;
using System.IO;
using System.Linq;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;
using Xunit;

namespace TalriTia.Tests
{
    /// <summary>
    /// Yield curves built as the program builds them: YieldCurveFactory.Get -> SetMarketData ->
    /// Calibrate -> P / Pillars, on a copy of the sample database (AUD3M from cash and swaps on
    /// 01/03/2021) with further quotes, schedulers and curves added in code. Each calibrated curve
    /// is checked by repricing its own input quotes.
    /// </summary>
    public class CurveTests : IDisposable
    {
        static readonly Date today = new Date("01/03/2021");
        readonly DatabaseTests.SampleCopy sample = new DatabaseTests.SampleCopy();
        readonly DataBaseXml db;

        public CurveTests()
        {
            db = sample.Db;
        }

        public void Dispose() { sample.Dispose(); }

        static Calendars AU() { return new Calendars { "AU" }; }
        static BusinessDayConvention MF() { return new BusinessDayConvention("ModifiedFollowing"); }
        static DayCounter Act365() { return new DayCounter("Act/365"); }

        static MarketRate[] Rates(params string[] ids)
        {
            return ids.Select(id => new MarketRate { ID = id, Include = true }).ToArray();
        }

        // Loaded fresh (not registered), given the day's market data and calibrated.
        YieldCurve Curve(string id)
        {
            YieldCurve curve = YieldCurveFactory.Get(id, db, false);
            curve.SetMarketData(today, db);
            curve.Calibrate(today);
            return curve;
        }

        void Quote(InterestRateQuote q, double value)
        {
            QuoteFactory.Create(q, db);
            db.AddQuote(q.ID, today, value);
        }

        void Cash(string id, string term, string scheduler, double pct)
        {
            Quote(new CashRate { ID = id, Type = "CashRate", Currency = "AUD", Term = new Period(term), SchedulerID = scheduler }, pct);
        }

        void Swap(string id, string term, string scheduler, double pct)
        {
            Quote(new SwapRate { ID = id, Type = "SwapRate", Currency = "AUD", Term = new Period(term), SchedulerID = scheduler }, pct);
        }

        void Leg(string id, string tenor, string dayCount = "Act/365", string payDelay = "0D")
        {
            SchedulerFactory.Create(new StandardLegScheduler { ID = id, Type = "Standard", Tenor = new Period(tenor),
                EffShift = new Period("0D"), Roll = "Backward", BSD = MF(), DayCount = new DayCounter(dayCount), Calendars = AU(),
                PayDelay = new Period(payDelay), FixingTerm = new Period("0D") }, db);
        }

        void ZeroCurve(string id, string ccy, double shortPct, double longPct)
        {
            Quote(new ZeroRate { ID = id + "1Y", Type = "ZeroRate", Currency = ccy, Maturity = new Date("01/03/2022") }, shortPct);
            Quote(new ZeroRate { ID = id + "10Y", Type = "ZeroRate", Currency = ccy, Maturity = new Date("01/03/2031") }, longPct);
            YieldCurveFactory.Create(new ZeroRateCurve { ID = id, Type = "ZeroRate", Currency = ccy,
                InterpolationType = "LinearZeroRate", MarketRateList = Rates(id + "1Y", id + "10Y") }, db);
        }

        // AUD overnight curve AUDOIS: 1D cash at 1%, annual OIS swaps 1Y, 2Y, 5Y on the overnight index
        void OIS(string payDelay = "0D")
        {
            SchedulerFactory.Create(new IndexScheduler { ID = "AUDAONIA", Type = "Overnight", EffShift = new Period("0D"),
                BSD = MF(), DayCount = Act365(), Calendars = AU() }, db);
            Cash("AUDAONIA", "1D", "AUDAONIA", 1.0);
            Leg("AUDOIS12M", "12M", "Act/365", payDelay);
            SchedulerFactory.Create(new IRSScheduler { ID = "AUDOISSWAP", Type = "FixFloat",
                Leg1GeneratorID = "AUDOIS12M", Leg2GeneratorID = "AUDOIS12M", IndexID = "AUDAONIA" }, db);
            Swap("AUDOIS1Y", "1Y", "AUDOISSWAP", 1.1);
            Swap("AUDOIS2Y", "2Y", "AUDOISSWAP", 1.3);
            Swap("AUDOIS5Y", "5Y", "AUDOISSWAP", 1.6);
            YieldCurveFactory.Create(new OISCurve { ID = "AUDOIS", Type = "OIS", Currency = "AUD", InterpolationType = "LinearZeroRate",
                MarketRateList = Rates("AUDAONIA", "AUDOIS1Y", "AUDOIS2Y", "AUDOIS5Y"), MaxIter = 50, Accuracy = 1e-10 }, db);
        }

        // AUD/USD spot at 0.78 (USD per AUD), settling T+2
        void Spot()
        {
            QuoteFactory.Create(new SpotFX { ID = "AUDUSDSPOT", Type = "SpotFX", Currency = "USD", BaseCurrency = "AUD",
                SettlementTime = new Period("2D"), BSD = MF(), Calendars = AU() }, db);
            db.AddQuote("AUDUSDSPOT", today, 0.78);
        }

        // The sample AUD3M definition under another id, changed by the caller
        void Libor(string id, Action<LiborCurve> change)
        {
            var curve = db.Get<LiborCurve>("AUD3M", ObjectCategory.Curves);
            curve.ID = id;
            change(curve);
            YieldCurveFactory.Create(curve, db);
        }

        static void AssertPar(YieldCurve disc, YieldCurve proj, params InterestRateQuote[] quotes)
        {
            foreach (SwapRate s in quotes.OfType<SwapRate>())
            {
                Assert.Equal(s.GetCurrentValue(), s.Scheduler().SwapRate(today, s.Term, disc, proj), 12);
            }
        }

        // ---------------------------------------------------------------------------------------
        // OIS, Libor (single and dual) and tenor-basis curves

        // The 3M cash pillar is 1 / (1 + 1.5% x 92/365), and every swap quote is the par rate of
        // its own schedule on the curve, whatever the interpolation between pillars.
        [Theory]
        [InlineData("LinearZeroRate")]
        [InlineData("SplineZeroRate")]
        [InlineData("PiecewiseConstantForward")]
        [InlineData("SplineLogBond")]
        [InlineData("HermiteLogBond")]
        [InlineData("LinearBond")]
        [InlineData("LinearLogBond")]
        public void LiborCurveRepricesItsCashAndSwapsForEachInterpolation(string interpolation)
        {
            Libor("AUD3M" + interpolation, c => c.InterpolationType = interpolation);

            YieldCurve curve = Curve("AUD3M" + interpolation);

            curve.Pillars(out Date[] dates, out double[] dfs);
            Assert.Equal(7, dates.Length);
            Assert.Equal(new Date("01/06/2021"), dates[0]);
            Assert.Equal(1.0 / (1.0 + 0.015 * 92 / 365.0), curve.P(dates[0]), 14);
            AssertPar(curve, curve, curve.GetQuotes());
        }

        // Overnight pillar 1 / (1 + 1% / 365); OIS par rate = sum P(pay) (P(start) / P(end) - 1)
        // / annuity, the compounded overnight leg, which telescopes to (1 - P(T)) / annuity when
        // paid at period end; with a 2-day payment delay the pillar is the last payment date.
        [Theory]
        [InlineData("0D")]
        [InlineData("2D")]
        public void OISCurveRepricesOvernightCashAndOISSwaps(string payDelay)
        {
            OIS(payDelay);

            YieldCurve curve = Curve("AUDOIS");

            Assert.Equal(1.0 / (1.0 + 0.01 / 365.0), curve.P(new Date("02/03/2021")), 14);
            foreach (SwapRate s in curve.GetQuotes().OfType<SwapRate>())
            {
                IRSScheduler scheduler = s.Scheduler();
                LegSchedule leg = scheduler.Schedule(2, today, s.Term);
                double flt = 0;
                for (int i = 0; i < leg.Pay.Length; i++) flt += curve.P(leg.Pay[i]) * (curve.P(leg.AccrualStart[i]) / curve.P(leg.AccrualEnd[i]) - 1.0);
                Assert.Equal(s.GetCurrentValue(), flt / scheduler.Annuity(today, s.Term, curve), 12);
            }
        }

        // Dual curve with a 3x6 FRA added: the FRA's forward is its quote, and the swaps are par
        // when discounted on AUDOIS and projected on the 3M curve.
        [Fact]
        public void DualLiborCurveRepricesFRAAndSwapsDiscountedOnOIS()
        {
            OIS();
            SchedulerFactory.Create(new FRAScheduler { ID = "AUDFRA", Type = "FRA", Tenor = new Period("3M"), EffShift = new Period("0D"),
                DayCount = Act365(), BSD = MF(), Calendars = AU() }, db);
            Quote(new FRA { ID = "AUDFRA3X6", Type = "FRA", Currency = "AUD", Term = new Period("6M"), SchedulerID = "AUDFRA" }, 1.55);
            Libor("AUD3MOIS", c => {
                c.UseDiscCurve = true; c.DiscCurveID = "AUDOIS";
                c.MarketRateList = c.MarketRateList.Concat(Rates("AUDFRA3X6")).ToArray();
            });

            YieldCurve ois = Curve("AUDOIS");
            YieldCurve curve = Curve("AUD3MOIS");

            Date fix = new Date("01/06/2021"), end = new Date("01/09/2021");
            Assert.Equal(1.0 / (1.0 + 0.015 * 92 / 365.0), curve.P(fix), 14);
            Assert.Equal(0.0155, (curve.P(fix) / curve.P(end) - 1.0) * 365 / 92.0, 12);
            AssertPar(ois, curve, curve.GetQuotes());
            // Discounting on the lower OIS curve moves the projection curve away from the single curve
            Assert.NotEqual(Curve("AUD3M").P(new Date("01/03/2031")), curve.P(new Date("01/03/2031")), 6);
            AssertFirstIndexFixedKeepsPillars(curve, (quotes, values, shifts) =>
            {
                ((LiborCurve)curve).Bootstrap(quotes, values, shifts, today, 50, 1e-10, "LinearZeroRate", null, true, true, ois.ZeroCurve(), out _, out double[] df, out _);
                return df;
            });
        }

        // 6M curve: 6M cash pillar in closed form; each 3s6s basis (on the 3M leg, in bp) equates
        // the two floating legs discounted on AUDOIS, 3M projected on AUD3MOIS and 6M on this curve,
        // and the 3Y 6M-swap less 3M-swap rate spread (%) is the spread of the two par rates.
        [Fact]
        public void TenorCurveRepricesSixMonthCashAndBasisSwaps()
        {
            OIS();
            Libor("AUD3MOIS", c => { c.UseDiscCurve = true; c.DiscCurveID = "AUDOIS"; });
            Cash("AUDBBSW6M", "6M", "AUDBBSW3M", 1.7);
            Leg("AUDFLT6M", "6M");
            SchedulerFactory.Create(new TBSScheduler { ID = "AUD3S6S", Type = "FloatFloat", Leg1GeneratorID = "AUDFLT3M",
                Leg2GeneratorID = "AUDFLT6M", RefIndexID = "AUDBBSW3M", AdjIndexID = "AUDBBSW6M" }, db);
            foreach (var b in new[] { Tuple.Create("1Y", 10.0), Tuple.Create("2Y", 12.0), Tuple.Create("5Y", 15.0) })
            {
                Quote(new TenorBasis { ID = "AUD3S6S" + b.Item1, Type = "TenorBasis", Currency = "AUD", Term = new Period(b.Item1),
                    SchedulerID = "AUD3S6S", BasisAddedToRef = true }, b.Item2);
            }
            SchedulerFactory.Create(new IRSScheduler { ID = "AUDIRS6M", Type = "FixFloat", Leg1GeneratorID = "AUDFIX6M",
                Leg2GeneratorID = "AUDFLT6M", IndexID = "AUDBBSW6M" }, db);
            Quote(new SwapRateSpread { ID = "AUD6S3S3Y", Type = "SwapRateSpread", Currency = "AUD", Term = new Period("3Y"),
                Swap1SchedulerID = "AUDIRS6M", Swap2SchedulerID = "AUDIRS" }, 0.13);
            YieldCurveFactory.Create(new TenorCurve { ID = "AUD6M", Type = "Tenor", Currency = "AUD", InterpolationType = "LinearZeroRate",
                MarketRateList = Rates("AUDBBSW6M", "AUD3S6S1Y", "AUD3S6S2Y", "AUD3S6S5Y", "AUD6S3S3Y"), MaxIter = 50, Accuracy = 1e-10,
                DiscCurveID = "AUDOIS", RefCurveID = "AUD3MOIS", ConvexityModel = new ConvexityModel { Type = "None" } }, db);

            YieldCurve ois = Curve("AUDOIS"), ref3M = Curve("AUD3MOIS");
            YieldCurve curve = Curve("AUD6M");

            Assert.Equal(1.0 / (1.0 + 0.017 * 184 / 365.0), curve.P(new Date("01/09/2021")), 14);
            foreach (TenorBasis q in curve.GetQuotes().OfType<TenorBasis>())
            {
                TBSScheduler s = q.Scheduler();
                LegSchedule leg3M = s.Schedule(1, today, q.Term), leg6M = s.Schedule(2, today, q.Term);
                double basis = (FloatLeg(leg6M, q.IndexAdj(), ois, curve) - FloatLeg(leg3M, q.IndexRef(), ois, ref3M))
                    / FixedLeg(leg3M, ois);
                Assert.Equal(q.GetCurrentValue(), basis, 12);
            }
            SwapRateSpread spread = curve.GetQuotes().OfType<SwapRateSpread>().Single();
            LegSchedule fix = spread.Swap1Scheduler().Schedule(1, today, spread.Term);
            double legs = FloatLeg(spread.Swap1Scheduler().Schedule(2, today, spread.Term), spread.Index1(), ois, curve)
                - FloatLeg(spread.Swap2Scheduler().Schedule(2, today, spread.Term), spread.Index2(), ois, ref3M);
            Assert.Equal(spread.GetCurrentValue(), legs / FixedLeg(fix, ois), 12);
            AssertFirstIndexFixedKeepsPillars(curve, (quotes, values, shifts) =>
            {
                ((TenorCurve)curve).Bootstrap(quotes, values, shifts, today, 50, 1e-10, "LinearZeroRate", null, true, ois.ZeroCurve(), ref3M.ZeroCurve(), out _, out double[] df, out _);
                return df;
            });
        }

        // Bootstrapped again with each swap's first index fixed at its quote of the day, which the
        // curves project for that period, the curve keeps its pillars.
        static void AssertFirstIndexFixedKeepsPillars(YieldCurve curve, Func<InterestRateQuote[], double[], double[], double[]> bootstrapFirstIndexFixed)
        {
            InterestRateQuote[] quotes = curve.GetQuotes();
            curve.Pillars(out _, out double[] projected);
            double[] fixedFirst = bootstrapFirstIndexFixed(quotes, quotes.Select(q => q.GetCurrentValue()).ToArray(), new double[quotes.Length]);
            for (int i = 0; i < projected.Length; i++)
                Assert.Equal(projected[i], fixedFirst[i], 10);
        }

        // ---------------------------------------------------------------------------------------
        // Cross-currency, bond, credit and zero-rate curves

        // USD curve under AUD collateral: AUD/USD forwards at 6M and 1Y, AUD 3M flat against
        // USD 3M + basis (bp) at 2Y and 5Y, and AUD 6M fixed (%) against USD 3M flat at 3Y,
        // notionals exchanged at spot and at maturity.
        [Fact]
        public void CrossCurrencyCurveRepricesFXForwardsAndBasisSwaps()
        {
            ZeroCurve("USDZERO", "USD", 0.2, 1.2);
            Spot();
            Quote(new ForwardFX { ID = "AUDUSD6M", Type = "ForwardFX", SpotID = "AUDUSDSPOT", Term = "6M", QuoteType = "Forward" }, 0.7765);
            Quote(new ForwardFX { ID = "AUDUSD1Y", Type = "ForwardFX", SpotID = "AUDUSDSPOT", Term = "1Y", QuoteType = "Forward" }, 0.7730);
            SchedulerFactory.Create(new IndexScheduler { ID = "USDLIBOR", Type = "Libor", EffShift = new Period("0D"),
                BSD = MF(), DayCount = new DayCounter("Act/360"), Calendars = AU() }, db);
            Quote(new CashRate { ID = "USDL3M", Type = "CashRate", Currency = "USD", Term = new Period("3M"), SchedulerID = "USDLIBOR" }, 0.2);
            Leg("USDFLT3M", "3M", "Act/360");
            SchedulerFactory.Create(new TBSScheduler { ID = "AUDUSDXCS", Type = "FloatFloat", Leg1GeneratorID = "AUDFLT3M",
                Leg2GeneratorID = "USDFLT3M", RefIndexID = "AUDBBSW3M", AdjIndexID = "USDL3M" }, db);
            Quote(new CrossCurrencyBasis { ID = "AUDUSDXCS2Y", Type = "CrossCurrencyBasis", Currency = "USD", Term = new Period("2Y"),
                SchedulerID = "AUDUSDXCS", CurrencyRef = "AUD", CurrencyAdj = "USD" }, 5.0);
            Quote(new CrossCurrencyBasis { ID = "AUDUSDXCS5Y", Type = "CrossCurrencyBasis", Currency = "USD", Term = new Period("5Y"),
                SchedulerID = "AUDUSDXCS", CurrencyRef = "AUD", CurrencyAdj = "USD" }, 8.0);
            SchedulerFactory.Create(new IRSScheduler { ID = "AUDUSDCCS", Type = "FixFloat", Leg1GeneratorID = "AUDFIX6M",
                Leg2GeneratorID = "USDFLT3M", IndexID = "USDL3M" }, db);
            Quote(new CrossCurrencySwapRate { ID = "AUDUSDCCS3Y", Type = "CrossCurrencySwapRate", Currency = "USD", Term = new Period("3Y"),
                SchedulerID = "AUDUSDCCS", CurrencyFix = "AUD", CurrencyFlt = "USD" }, 1.8);
            YieldCurveFactory.Create(new CrossCurrencyCurve { ID = "USDAUDXCCY", Type = "CrossCurrency", Currency = "USD", BaseCurrency = "AUD",
                DomDiscCurveID = "AUD3M", DomProjCurveID = "AUD3M", ForProjCurveID = "USDZERO", InterpolationType = "LinearZeroRate",
                MarketRateList = Rates("AUDUSD6M", "AUDUSD1Y", "AUDUSDXCS2Y", "AUDUSDXCS5Y", "AUDUSDCCS3Y"), MaxIter = 50, Accuracy = 1e-10 }, db);

            YieldCurve aud = Curve("AUD3M"), usd = Curve("USDZERO");
            YieldCurve curve = Curve("USDAUDXCCY");

            curve.Pillars(out Date[] dates, out double[] dfs);
            ForwardFX[] forwards = curve.GetQuotes().OfType<ForwardFX>().ToArray();
            SpotFX spot = forwards[0].SpotQuote();
            for (int i = 0; i < forwards.Length; i++)
            {
                Assert.Equal(forwards[i].GetCurrentValue(), spot.Forward(today, dates[i], aud, curve), 12);
            }
            Date spotDate = spot.SettlementDate(today);
            foreach (CrossCurrencyBasis q in curve.GetQuotes().OfType<CrossCurrencyBasis>())
            {
                TBSScheduler s = q.Scheduler();
                LegSchedule audLeg = s.Schedule(1, today, q.Term), usdLeg = s.Schedule(2, today, q.Term);
                double audAtSpot = (FloatLeg(audLeg, q.IndexRef(), aud, aud) + aud.P(audLeg.Pay.Last())) / aud.P(spotDate);
                double basis = (audAtSpot * curve.P(spotDate) - FloatLeg(usdLeg, q.IndexAdj(), curve, usd) - curve.P(usdLeg.Pay.Last()))
                    / FixedLeg(usdLeg, curve);
                Assert.Equal(q.GetCurrentValue(), basis, 12);
            }
            CrossCurrencySwapRate ccs = curve.GetQuotes().OfType<CrossCurrencySwapRate>().Single();
            LegSchedule fixLeg = ccs.Scheduler().Schedule(1, today, ccs.Term), fltLeg = ccs.Scheduler().Schedule(2, today, ccs.Term);
            double usdAtSpot = (FloatLeg(fltLeg, ccs.Index(), curve, usd) + curve.P(fltLeg.Pay.Last())) / curve.P(spotDate);
            Assert.Equal(ccs.GetCurrentValue(), (usdAtSpot * aud.P(spotDate) - aud.P(fixLeg.Pay.Last())) / FixedLeg(fixLeg, aud), 12);
        }

        // 6M bill at 99.2, 1Y bill at a 1% simple yield from its T+2 settlement, and a 2% 3Y
        // semi-annual bond at 101 clean: its coupons and redemption discount to clean + accrued.
        [Fact]
        public void BondCurveRepricesZeroAndCouponBondQuotes()
        {
            Quote(new ZeroCouponBondPrice { ID = "ACGB6M", Type = "ZeroCouponBondPrice", Currency = "AUD", Maturity = new Date("01/09/2021"),
                SettShift = new Period("0D"), BSD = MF(), Calendars = AU() }, 99.2);
            Quote(new ZeroCouponBondYield { ID = "ACGB1Y", Type = "ZeroCouponBondYield", Currency = "AUD", Maturity = new Date("01/03/2022"),
                SettShift = new Period("2D"), BSD = MF(), Calendars = AU(), DayCount = Act365(), Compounding = "Simple" }, 1.0);
            Quote(new CouponBondPrice { ID = "ACGB3Y", Type = "CouponBondPrice", Currency = "AUD", SchedulerID = "AUDFIX6M",
                TradeDate = new Date("16/11/2020"), Maturity = new Date("16/11/2023"), Coupon = 2.0 }, 101.0);
            YieldCurveFactory.Create(new BondCurve { ID = "ACGB", Type = "Bond", Currency = "AUD", InterpolationType = "LinearZeroRate",
                MarketRateList = Rates("ACGB3Y", "ACGB1Y", "ACGB6M"), MaxIter = 50, Accuracy = 1e-10 }, db);

            YieldCurve curve = Curve("ACGB");

            Assert.Equal(0.992, curve.P(new Date("01/09/2021")), 14);
            Assert.Equal(curve.P(new Date("03/03/2021")) / (1.0 + 0.01 * 363 / 365.0), curve.P(new Date("01/03/2022")), 12);
            CouponBondPrice bond = curve.GetQuotes().OfType<CouponBondPrice>().Single();
            LegSchedule flows = bond.Schedule();
            double dirty = curve.P(bond.Maturity);
            for (int i = 0; i < flows.Pay.Length; i++)
            {
                if (flows.Pay[i] > today) dirty += 0.02 * flows.Accrual[i] * curve.P(flows.Pay[i]);
            }
            Assert.Equal(1.01 + 0.02 * 105 / 365.0, dirty, 12);
        }

        // Survival curve from 1Y and 3Y spreads (bp) and a 5Y upfront (2% with 100bp running),
        // 40% recovery, discounted on AUD3M: each quote's CDS reprices it at the calibrated pillar,
        // and the 1Y survival is close to the credit triangle exp(-s/(1-R) t).
        [Fact]
        public void CreditCurveRepricesSpreadAndUpfrontQuotes()
        {
            CreditCurve curve = CreditCurveRepricingItsQuotes("AUD3M", 80, 100, 2.0);

            curve.Pillars(out Date[] dates, out double[] survival);
            double t = new ModelDayCounter().YearFraction(today, dates[0]);
            Assert.Equal(Math.Exp(-0.008 / 0.6 * t), survival[0], 3);
        }

        // The ACME survival curve from 1Y and 3Y spreads (bp) and a 5Y upfront (% with 100bp
        // running), 40% recovery, discounted on discCurveID; each quote's CDS is worth 0 (spread)
        // or -upfront at the calibrated pillar.
        CreditCurve CreditCurveRepricingItsQuotes(string discCurveID, double spread1Y, double spread3Y, double upfront5Y)
        {
            SchedulerFactory.Create(new IMMLegScheduler { ID = "AUDCDS", Type = "IMM", Tenor = new Period("3M"), EffShift = new Period("1D"),
                Roll = "Backward", BSD = new BusinessDayConvention("Following"), DayCount = new DayCounter("Act/360"), Calendars = AU(),
                IMMDayOfMonth = 20, AccruedOnMaturity = true, Mode = "OnDefaultDate" }, db);
            Quote(new CreditSpread { ID = "ACME1Y", Type = "CreditSpread", Currency = "AUD", Term = new Period("1Y"), SchedulerID = "AUDCDS",
                RecoveryRate = 40 }, spread1Y);
            Quote(new CreditSpread { ID = "ACME3Y", Type = "CreditSpread", Currency = "AUD", Term = new Period("3Y"), SchedulerID = "AUDCDS",
                RecoveryRate = 40 }, spread3Y);
            Quote(new Upfront { ID = "ACME5Y", Type = "Upfront", Currency = "AUD", Term = new Period("5Y"), SchedulerID = "AUDCDS",
                RecoveryRate = 40, CreditSpread = 100 }, upfront5Y);
            YieldCurveFactory.Create(new CreditCurve { ID = "ACME", Type = "Credit", Currency = "AUD", InterpolationType = "LinearZeroRate",
                MarketRateList = Rates("ACME1Y", "ACME3Y", "ACME5Y"), MaxIter = 100, Accuracy = 1e-12, DiscCurveID = discCurveID }, db);

            YieldCurve disc = Curve(discCurveID);
            var curve = (CreditCurve)Curve("ACME");

            curve.Pillars(out Date[] dates, out double[] survival);
            InterestRateQuote[] quotes = curve.GetQuotes();
            for (int i = 0; i < quotes.Length; i++)
            {
                var cds = new CDSFunction((CreditQuote)quotes[i], quotes[i].GetCurrentValue(), today, disc, curve);
                Assert.Equal(cds.GetQuotePV(), cds.Value(survival[i]), 9);
            }
            return curve;
        }

        // Pillars at exp(-r t) with t in the model day count; zero rates linear in t between them.
        [Fact]
        public void ZeroRateCurveDiscountsAtItsQuotedRates()
        {
            ZeroCurve("AUDZERO", "AUD", 1.0, 2.5);

            YieldCurve curve = Curve("AUDZERO");

            var dc = new ModelDayCounter();
            double t1 = dc.YearFraction(today, new Date("01/03/2022")), t10 = dc.YearFraction(today, new Date("01/03/2031"));
            double t5 = dc.YearFraction(today, new Date("02/03/2026"));
            Assert.Equal(Math.Exp(-0.01 * t1), curve.P(new Date("01/03/2022")), 14);
            Assert.Equal(Math.Exp(-0.025 * t10), curve.P(new Date("01/03/2031")), 14);
            Assert.Equal(Math.Exp(-(0.01 + 0.015 * (t5 - t1) / (t10 - t1)) * t5), curve.P(new Date("02/03/2026")), 14);
        }

        // ---------------------------------------------------------------------------------------
        // Derived discount curves (DataBase.DiscountCurve through the CSA map is in
        // DatabaseTests.DiscountCurveFollowsTheCounterpartyType)

        // AUD flows under USD collateral: the AUD curve of the AUD/USD index times the USD
        // collateral (OIS) curve over the index's USD curve.
        [Fact]
        public void CSACurveDiscountsThroughTheCollateralCurve()
        {
            ZeroCurve("USDZERO", "USD", 0.2, 1.2);
            ZeroCurve("USDOIS", "USD", 0.1, 1.0);
            Spot();
            IndexFactory.Create(new SpotFXIndex { ID = "AUDUSDSPOT", Type = "SpotFX", QuoteID = "AUDUSDSPOT",
                CurrencyCurveID = "USDZERO", BaseCurrencyCurveID = "AUD3M" }, db);
            YieldCurveFactory.Create(new CSACurve { ID = "AUDCSAUSD", Type = "CSA", Currency = "AUD", TargetCurrency = "USD",
                CollateralCurveID = "USDOIS" }, db);

            YieldCurve aud = Curve("AUD3M"), usd = Curve("USDZERO"), ois = Curve("USDOIS");
            YieldCurve curve = Curve("AUDCSAUSD");

            foreach (Date d in new[] { new Date("01/06/2021"), new Date("01/03/2024"), new Date("03/03/2031") })
            {
                Assert.Equal(aud.P(d) * ois.P(d) / usd.P(d), curve.P(d), 14);
            }
        }

        // 6M pillars to 5Y over AUD3M and a flat 2% curve that crosses it: each period's growth
        // P(left) / P(right) is the largest of the sources' when the poster holds the option and
        // the smallest otherwise, and each source is the cheapest somewhere.
        [Theory]
        [InlineData("Poster")]
        [InlineData("Receiver")]
        public void CTDCurveChainsTheCheapestSourceForward(string side)
        {
            ZeroCurve("AUDZERO", "AUD", 2.0, 2.0);
            YieldCurveFactory.Create(new CTDCurve { ID = "AUDCTD", Type = "CTD", Currency = "AUD", InterpolationType = "LinearZeroRate",
                Interval = new Period("6M"), LastPillar = new Period("5Y"), OptionSide = side, Calendars = AU(),
                SourceCurves = new[] { "AUD3M", "AUDZERO" } }, db);

            YieldCurve[] sources = { Curve("AUD3M"), Curve("AUDZERO") };
            YieldCurve curve = Curve("AUDCTD");

            curve.Pillars(out Date[] dates, out double[] dfs);
            Assert.Equal(10, dates.Length);
            var chosen = new System.Collections.Generic.HashSet<int>();
            Date left = today;
            foreach (Date right in dates)
            {
                double[] growth = sources.Select(c => c.P(left) / c.P(right)).ToArray();
                double cheapest = side == "Poster" ? growth.Max() : growth.Min();
                Assert.Equal(cheapest, curve.P(left) / curve.P(right), 12);
                chosen.Add(Array.IndexOf(growth, cheapest));
                left = right;
            }
            Assert.Equal(2, chosen.Count);
        }

        // ---------------------------------------------------------------------------------------
        // Rules the bootstraps rest on

        // Bootstrapper.OrderQuotes: the quotes listed longest first give the same curve.
        [Fact]
        public void QuotesAreBootstrappedInMaturityOrder()
        {
            Libor("AUD3MREV", c => c.MarketRateList = c.MarketRateList.Reverse().ToArray());

            Curve("AUD3M").Pillars(out Date[] dates, out double[] dfs);
            Curve("AUD3MREV").Pillars(out Date[] revDates, out double[] revDfs);

            Assert.Equal(dates, revDates);
            for (int i = 0; i < dfs.Length; i++) Assert.Equal(dfs[i], revDfs[i], 12);
        }

        // MarketRateList: Include=false leaves the 10Y quote out, and a 10bp Shift on the cash quote
        // bootstraps it at 1.6%.
        [Fact]
        public void ExcludedQuoteIsLeftOutAndShiftMovesItsQuote()
        {
            Libor("AUD3MSHIFT", c => { c.MarketRateList[6].Include = false; c.MarketRateList[0].Shift = 10; });

            YieldCurve curve = Curve("AUD3MSHIFT");

            curve.Pillars(out Date[] dates, out double[] dfs);
            Assert.Equal(6, dates.Length);
            Assert.Equal(new Date("01/03/2028"), dates.Last());
            Assert.Equal(1.0 / (1.0 + 0.016 * 92 / 365.0), dfs[0], 14);
            AssertPar(curve, curve, curve.GetQuotes());
        }

        // Jun and Sep 2021 3M futures (third Wednesday) between the 3M cash and the 1Y swap. With
        // no convexity model the forward over each contract is its quote; Hull-White with zero
        // mean reversion and 2% volatility takes 0.5 sigma^2 t0 t1 off it.
        [Fact]
        public void HullWhiteConvexityLowersTheFuturesForward()
        {
            SchedulerFactory.Create(new FuturesScheduler { ID = "AUDIR", Type = "Futures", Tenor = new Period("3M"), EffShift = new Period("0D"),
                DayCount = Act365(), WeekOfMonth = 3, DayOfWeek = "Wednesday", BSD = MF(), Calendars = AU() }, db);
            Directory.CreateDirectory(Path.Combine(sample.Root, "Futures"));
            File.WriteAllText(Path.Combine(sample.Root, "Futures", "AUDFUT3M.xml"), "<FuturesList>"
                + "<FuturesContract><Maturity>" + new Date("16/06/2021").serialNumber() + "</Maturity><ID>AUDIRJUN2021</ID></FuturesContract>"
                + "<FuturesContract><Maturity>" + new Date("15/09/2021").serialNumber() + "</Maturity><ID>AUDIRSEP2021</ID></FuturesContract>"
                + "</FuturesList>");
            Quote(new Futures { ID = "AUDIR1", Type = "Futures", Currency = "AUD", Term = new Period("4M"), SchedulerID = "AUDIR" }, 1.55);
            Quote(new Futures { ID = "AUDIR2", Type = "Futures", Currency = "AUD", Term = new Period("7M"), SchedulerID = "AUDIR" }, 1.60);
            foreach (var model in new[] { Tuple.Create("None", 0.0), Tuple.Create("HullWhite", 2.0) })
            {
                Libor("AUD3M" + model.Item1, c => {
                    c.MarketRateList = Rates("AUDBBSW3M", "AUDIR1", "AUDIR2", "AUDSWAP1Y", "AUDSWAP2Y");
                    c.ConvexityModel = new ConvexityModel { Type = model.Item1, MeanReversion = 0, Volatility = model.Item2 };
                });
            }

            YieldCurve none = Curve("AUD3MNone"), hullWhite = Curve("AUD3MHullWhite");

            Date[] imm = { new Date("16/06/2021"), new Date("15/09/2021"), new Date("15/12/2021") };
            double[] futures = { 0.0155, 0.016 };
            for (int i = 0; i < 2; i++)
            {
                double t0 = (imm[i] - today) / 365.0, t1 = (imm[i + 1] - today) / 365.0, acc = (imm[i + 1] - imm[i]) / 365.0;
                Assert.Equal(futures[i], (none.P(imm[i]) / none.P(imm[i + 1]) - 1.0) / acc, 12);
                Assert.Equal(futures[i] - 0.5 * 0.02 * 0.02 * t0 * t1, (hullWhite.P(imm[i]) / hullWhite.P(imm[i + 1]) - 1.0) / acc, 12);
            }
        }

        // A dual curve rebuilds when only its discount curve's quotes move: on the next day every
        // quote is unchanged but the OIS 5Y, from 1.6% to 1.7%.
        [Fact]
        public void DualCurveRebuildsWhenOnlyItsDiscountCurveMoves()
        {
            OIS();
            Libor("AUD3MOIS", c => { c.UseDiscCurve = true; c.DiscCurveID = "AUDOIS"; });
            var nextDay = new Date("02/03/2021");
            foreach (string id in new[] { "AUDBBSW3M", "AUDSWAP1Y", "AUDSWAP2Y", "AUDSWAP3Y", "AUDSWAP5Y", "AUDSWAP7Y", "AUDSWAP10Y",
                "AUDAONIA", "AUDOIS1Y", "AUDOIS2Y" })
            {
                db.AddQuote(id, nextDay, db.GetQuote(id, today));
            }
            db.AddQuote("AUDOIS5Y", nextDay, 1.7);

            YieldCurve curve = Curve("AUD3MOIS");
            double p10Y = curve.P(new Date("03/03/2031"));

            curve.SetMarketData(nextDay, db);
            curve.Calibrate(nextDay);

            Assert.Equal(1, curve.CalibrationIdx());
            Assert.NotEqual(p10Y, curve.P(new Date("03/03/2031")), 6);
        }

        // An unknown interpolation, a bootstrap that cannot converge within MaxIter, and a quote
        // type the curve does not bootstrap.
        [Fact]
        public void CurveErrorsNameTheirCause()
        {
            Libor("AUD3MCUBIC", c => c.InterpolationType = "Cubic");
            Libor("AUD3MONEITER", c => c.MaxIter = 1);
            ZeroCurve("AUDZERO", "AUD", 1.0, 2.0);
            YieldCurveFactory.Create(new OISCurve { ID = "AUDOISZERO", Type = "OIS", Currency = "AUD", InterpolationType = "LinearZeroRate",
                MarketRateList = Rates("AUDBBSW3M", "AUDZERO1Y"), MaxIter = 50, Accuracy = 1e-10 }, db);

            Assert.Equal("Invalid curve type: Cubic", Assert.Throws<Exception>(() => Curve("AUD3MCUBIC")).Message);
            Assert.Equal("Iterative bootstrap did not converge", Assert.Throws<Exception>(() => Curve("AUD3MONEITER")).Message);
            Assert.Equal("Invalid quote type in OIS bootstrap.", Assert.Throws<Exception>(() => Curve("AUDOISZERO")).Message);
        }

        // The 5Y CDS ends on 20/03/2026, past the last pillar (5Y) of its AUDOIS discount curve:
        // the survival curve still calibrates and each quote's CDS reprices it.
        [Fact]
        public void CreditCurveCalibratesPastTheLastDiscountPillar()
        {
            OIS();
            CreditCurve curve = CreditCurveRepricingItsQuotes("AUDOIS", 60, 90, 1.5);

            curve.Pillars(out Date[] dates, out double[] _);
            Curve("AUDOIS").Pillars(out Date[] discDates, out double[] _);
            Assert.True(dates[2] > discDates.Max());
        }

        static double FloatLeg(LegSchedule leg, CashRate index, YieldCurve disc, YieldCurve proj)
        {
            double pv = 0;
            for (int i = 0; i < leg.Pay.Length; i++) pv += disc.P(leg.Pay[i]) * index.ForwardValue(leg.Fixing[i], proj) * leg.Accrual[i];
            return pv;
        }

        static double FixedLeg(LegSchedule leg, YieldCurve disc)
        {
            double annuity = 0;
            for (int i = 0; i < leg.Pay.Length; i++) annuity += disc.P(leg.Pay[i]) * leg.Accrual[i];
            return annuity;
        }
    }
}
