/*
 * Values swaps and bonds in closed form by discounting each cash flow of a leg to the settlement
 * date. CalculateSwap and CalculateBond read the trade's model, discount curve and calculate-all
 * flag, then pass each leg to CalculateLeg. CalculateLeg combines discount factor, FX forward,
 * notional, sign, accrual and a coupon rate from CalculateCashFlow. CalculateCashFlow takes the
 * rate from a numeric type string, a fixed payoff or a past fixing, or else sends it to
 * CalculateFloatCashFlow. That method picks an AnalyticCalculator routine by cash-flow subclass.
 * The calculator's Option and ModelDependentForward throw unless the model supplies a subclass
 * that overrides them.
 */
using System.Globalization;
using TalriTia.Trades;
using TalriTia.Market;
using TalriTia.Market.Quotes;

namespace TalriTia.Valuation
{
    public class Analytic : Method
    {

        /// <summary>
        /// Both legs use the same discount curve and model, so each leg's pay or receive direction
        /// comes only from its own Sign() inside CalculateLeg.
        /// </summary>
        public override SwapPricingReport CalculateSwap(Date pricingDate, Date settlDate, Swap swap)
        {
            Model model = swap.Model();
            YieldCurve discCurve = swap.DiscountCurve();
            bool calculateAll = swap.GetCalculateAll();
            LegPricingReport leg1PV = CalculateLeg(pricingDate, settlDate, swap.Leg1(), discCurve, model, calculateAll);
            LegPricingReport leg2PV = CalculateLeg(pricingDate, settlDate, swap.Leg2(), discCurve, model, calculateAll);
            return new SwapPricingReport(pricingDate, settlDate, swap.Currency, leg1PV, leg2PV, calculateAll);
        }

        /// <summary>
        /// The currency is copied here because CalculateLeg is given no currency.
        /// </summary>
        public override BondPricingReport CalculateBond(Date pricingDate, Date settlDate, Bond bond)
        {
            Model model = bond.Model();
            YieldCurve discCurve = bond.DiscountCurve();
            bool calculateAll = bond.GetCalculateAll();
            BondPricingReport pricingReport = CalculateLeg(pricingDate, settlDate, bond.Leg(), discCurve, model, calculateAll);
            pricingReport.Currency = bond.Currency;
            pricingReport.PricingDate = pricingDate;
            pricingReport.SettlementDate = settlDate;
            return pricingReport;
        }

        /// <summary>
        /// Each flow paid after settlement is P(pay) × FX forward × notional × sign × accrual ×
        /// rate. Reset legs add a notional-step exchange, and the last flow adds principal. Every
        /// flow is divided by P(settl), so the PV is as of settlement. Flows paid on or before
        /// settlement stay in cf as zero, which keeps cf aligned index by index with cashFlows.
        /// </summary>
        private BondPricingReport CalculateLeg(Date pricingDate, Date settlDate, Leg leg, YieldCurve discCurve, Model model, bool calculateAll)
        {
            CashFlow[] cashFlows = leg.CashFlows();
            // Dividing by this factor moves present values forward to settlement; for example,
            // P(settl)=0.99 turns a discounted 0.95 into about 0.9596.
            double Psettl = discCurve.P(settlDate);
            double sign = leg.Sign();
            bool includePrincipal = leg.IncludePrincipal;
            int nCashFlows = cashFlows.Length;
            object[] cf = new object[nCashFlows];
            double flow, leg_pv = 0.0;
            FXConverter flowFXConv = leg.CashFlowFXConverter();
            double resetNotional;
            FXConverter resetFXConv;
            // The return value says whether the notional resets; resetNotional and resetFXConv are
            // only meaningful when it is true.
            bool includeReset = leg.ResetSettings(out resetNotional, out resetFXConv);
            for (int i = 0; i < nCashFlows; i++)
            {
                CashFlow cf_ = cashFlows[i];
                Date pay = cf_.Pay;
                flow = 0.0;
                // The comparison is strict, so a flow paying exactly on the settlement date counts
                // as zero.
                if (pay > settlDate)
                {
                    double beta = discCurve.P(pay);
                    double forward = flowFXConv.Forward(pay);
                    double alpha = CalculateCashFlow(pricingDate, cf_, leg.Indexes(), model);
                    double notional;
                    // A fixing on or after the pricing date is still unknown, so the notional is
                    // projected as resetNotional × FX forward at that fixing; otherwise the cash
                    // flow's stored notional is used.
                    if (includeReset && cf_.Fixing >= pricingDate)
                        notional = resetNotional * resetFXConv.Forward(cf_.Fixing, shiftToSettlement: true);
                    else
                        notional = cf_.Notional;
                    // Example: beta 0.97, forward 1, notional 1,000,000, sign +1, Acc 0.5, alpha
                    // 0.04 gives 19,400 before the division by Psettl.
                    flow = beta * forward * notional * sign * cf_.Acc * alpha;
                    // Reset legs also exchange the change in notional between this period and the
                    // next. With 100 now and 102 next, beta×forward×sign×(−2) is added. The last
                    // flow has no next period and is skipped here.
                    if (includeReset && i < nCashFlows - 1)
                    {
                        CashFlow nextCF = cashFlows[i + 1];
                        double nextNotional;
                        if (nextCF.Fixing >= pricingDate)
                            nextNotional = resetNotional * resetFXConv.Forward(nextCF.Fixing, shiftToSettlement: true);
                        else
                            nextNotional = nextCF.Notional;
                        flow += beta * forward * sign * (notional - nextNotional);
                    }
                    // Principal is added only on the final cash flow, and only when that flow pays
                    // after settlement. Reset legs use the projected last notional; other legs use
                    // the fixed PrincipalPayment amount.
                    if (includePrincipal && i == nCashFlows - 1)
                    {
                        double prinNotional = includeReset ? notional : leg.PrincipalPayment.Amount;
                        flow += beta * forward * prinNotional * sign;
                    }
                    flow /= Psettl;
                }
                // Per-flow values are stored as objects in cf for ReportFutureCashFlows.
                cf[i] = flow;
                leg_pv += flow;
            }
            BondPricingReport pricingReport = new BondPricingReport(legName: "Leg", pricingDate: pricingDate, settlDate: settlDate);
            pricingReport.PV = leg_pv;
            // This method has no exotic features, so the exotic totals and cash flows mirror the
            // underlying ones. The expected maturity is the final pay date, and the
            // early-redemption probability is zero.
            if (calculateAll)
            {
                pricingReport.UnderlyingTotals.Dirty = leg_pv;
                // Accrued interest is converted at the FX forward for the settlement date, and
                // clean is dirty minus that accrued amount.
                double accrued = flowFXConv.Forward(settlDate) * leg.Accrued();
                pricingReport.UnderlyingTotals.Clean = leg_pv - accrued;
                pricingReport.UnderlyingTotals.Accrued = accrued;
                pricingReport.ExoticTotals.Dirty = pricingReport.UnderlyingTotals.Dirty;
                pricingReport.ExoticTotals.Clean = pricingReport.UnderlyingTotals.Clean;
                pricingReport.ExoticTotals.Accrued = pricingReport.UnderlyingTotals.Accrued;
                pricingReport.ExoticTotals.Dirty = pricingReport.UnderlyingTotals.Dirty;
                pricingReport.UnderlyingCashFlows = pricingReport.ReportFutureCashFlows(pricingDate, leg, cf, fromAll: true);
                pricingReport.ExoticCashFlows = pricingReport.UnderlyingCashFlows;
                Date maturity = cashFlows.Back().Pay;
                pricingReport.Maturity = maturity;
                // TimeToMaturity is the ModelDayCounter year fraction from the pricing date to the
                // last pay date.
                pricingReport.TimeToMaturity = new ModelDayCounter().YearFraction(pricingDate, maturity);
                pricingReport.ExpectedMaturity = maturity;
                pricingReport.TimeToExpectedMaturity = pricingReport.TimeToMaturity;
                pricingReport.EarlyRedemptionProbability = 0.0;
            }
            return pricingReport;
        }

        /// <summary>
        /// Returns, in input order, the bare coupon rate of each cash flow, without accrual,
        /// notional, FX or discounting.
        /// </summary>
        public double[] ExpectedCoupons(Date pricingDate, CashFlow[] cashFlows, Index[] indexes, Model model)
        {
            int n = cashFlows.Length;
            double[] p = new double[n];
            for (int i = 0; i < n; i++)
                p[i] = CalculateCashFlow(pricingDate, cashFlows[i], indexes, model);
            return p;
        }

        /// <summary>
        /// The checks run in order and the first match wins. Already-paid flows are zero. A Type
        /// string that parses as a number is read as a percentage, so "3.5" gives 0.035. Next come
        /// FixCashFlow payoffs, then known fixings, and only then float pricing.
        /// </summary>
        private double CalculateCashFlow(Date pricingDate, CashFlow cf, Index[] indexes, Model model)
        {
            double flow;
            if (cf.Pay <= pricingDate)
                flow = 0.0;
            else if (double.TryParse(cf.Type, NumberStyles.Float, CultureInfo.InvariantCulture, out flow))
                flow /= 100.0;
            else if (cf is FixCashFlow)
                flow = cf.Payoff(null);
            else if (cf.IsFixed())
                flow = cf.FixingValue();
            else
                flow = CalculateFloatCashFlow(pricingDate, cf, indexes, model);
            return flow;
        }

        /// <summary>
        /// Only indexes[0] is ever used, and the subclass tests run in the order shown. Any other
        /// cash-flow type throws, naming this method's Type.
        /// </summary>
        protected virtual double CalculateFloatCashFlow(Date pricingDate, CashFlow cf, Index[] indexes, Model model)
        {
            AnalyticCalculator calculator = model.AnalyticCalculator();
            if (cf is OISpreadCashFlow)
                return calculator.OISpread(pricingDate, (OISpreadCashFlow)cf, indexes[0]);
            else if (cf is SpreadCashFlow)
                return calculator.Spread(pricingDate, (SpreadCashFlow)cf, indexes[0]);
            else if (cf is PowerCashFlow)
                return calculator.Power(pricingDate, (PowerCashFlow)cf, indexes[0]);
            else if (cf is PRDCCashFlow)
                return calculator.PRDC(pricingDate, (PRDCCashFlow)cf, indexes[0]);
            else if (cf is CapFloorCashFlow)
                return calculator.CapFloor(pricingDate, (CapFloorCashFlow)cf, indexes[0]);
            else
                throw new System.Exception("Single cash-flow calculation not supported for method " + Type);
        }

    }

    /// <summary>
    /// Turns single coupons into forwards plus option values. Option and ModelDependentForward are
    /// the points a model-specific subclass overrides.
    /// </summary>
    public class AnalyticCalculator
    {
        /// <summary>
        /// Only Libor indexes are accepted. The coupon is one option on the index at the fixing
        /// date, with call or put chosen by IsCall.
        /// </summary>
        public double CapFloor(Date pricing, CapFloorCashFlow cf, Index index)
        {
            if (!(index is LiborIndex))
                throw new System.Exception("Cap/Floor cash-flow called on non-Libor index type: " + index.Type);
            double strike = cf.NumericalStrike();
            bool isCall = cf.IsCall();
            return Option(pricing, cf.Fixing, strike, isCall, index);
        }

        /// <summary>
        /// Priced as a power coupon with gearing cf/S0 and margin −cd. For example, cf=0.1, S0=1.25
        /// and cd=0.05 give gearing 0.08 and margin −0.05. A zero S0 would divide by zero, so it is
        /// rejected.
        /// </summary>
        public double PRDC(Date pricing, PRDCCashFlow cf, Index index)
        {
            double S0 = cf.NumericalS0();
            double cf_ = cf.NumericalCf();
            double cd = cf.NumericalCd();
            if (S0.EqualTo(0.0))
                throw new System.Exception("PRDC spot scalar S0 equal to 0");
            return Power(pricing, cf.Fixing, cf_ / S0, -(cd), cf.Floor, cf.Cap, index);
        }

        public double Power(Date pricing, PowerCashFlow cf, Index index)
        {
            return Power(pricing, cf.Fixing, cf.NumericalGearing(), cf.NumericalStrike(), cf.Floor, cf.Cap, index);
        }


        /// <summary>
        /// The spread is added to the index forward at the fixing date.
        /// </summary>
        public double Spread(Date pricing, SpreadCashFlow cf, Index index)
        {
            return Forward(pricing, cf.Fixing, index) + cf.NumericalSpread();
        }

        /// <summary>
        /// The day counter comes from the overnight index's quote, and forwards come from its
        /// projection curve.
        /// </summary>
        public double OISpread(Date pricing, OISpreadCashFlow cf, Index index)
        {
            OvernightIndex indx = (OvernightIndex)index;
            CashRate quote = indx.Quote();
            quote.GetCalendar();
            quote.BSD();
            DayCounter dayCounter = quote.DayCount();
            YieldCurve projCurve = indx.ProjectionCurve();

            // Once the period has started, the realised part compounds at AccruedRate and the rest
            // uses the curve forward plus spread; the result is annualised over the whole period.
            // Example: 0.02 over 0.25y gives accTerm 1.005; eta 0.25 with fwd 0.03 and spread
            // 0.001 gives 1.005×1.00775−1 = 0.01278875, and 0.01278875/0.5 = 0.0255775.
            if (cf.IsAccrued())
            {
                double accRate = cf.AccruedRate();
                double accTerm = 1.0 + accRate * dayCounter.YearFraction(cf.AccStart, pricing);
                double eta = dayCounter.YearFraction(pricing, cf.AccEnd);
                double fwd = (projCurve.P(pricing) / projCurve.P(cf.AccEnd) - 1.0) / eta;
                double payoff = (accTerm * (1.0 + (fwd + cf.NumericalSpread()) * eta) - 1.0) / dayCounter.YearFraction(cf.AccStart, cf.AccEnd);
                return payoff;
            }
            else
            {
                // Before accrual starts, the coupon is the simple curve forward over the whole
                // period plus the spread.
                double payoff = (projCurve.P(cf.AccStart) / projCurve.P(cf.AccEnd) - 1.0) / dayCounter.YearFraction(cf.AccStart, cf.AccEnd) + cf.NumericalSpread();
                return payoff;
            }

        }

        /// <summary>
        /// Libor and spot-FX forwards come from the index itself, and FX is taken without
        /// settlement shift. Other index types go to ModelDependentForward.
        /// </summary>
        private double Forward(Date pricing, Date fixing, Index index)
        {
            if (index is LiborIndex)
                return ((LiborIndex)index).Forward(fixing);
            else if (index is SpotFXIndex)
                return ((SpotFXIndex)index).Forward(fixing, settlShift: false);
            else
                return ModelDependentForward(pricing, fixing, index);
        }

        /// <summary>
        /// The base version throws, so forwards on other index types need a calculator subclass.
        /// </summary>
        protected virtual double ModelDependentForward(Date pricing, Date fixing, Index index)
        {
            throw new System.Exception("Forward cash-flow not supported for chosen model");
        }

        /// <summary>
        /// The base version throws. Cap/floor coupons, and power coupons with a cap or floor and
        /// non-zero gearing, therefore need a calculator subclass.
        /// </summary>
        protected virtual double Option(Date pricing, Date fixing, double strike, bool isCall, Index index)
        {
            throw new System.Exception("Option cash-flow not supported for chosen model");
        }

        /// <summary>
        /// The coupon is gearing×I+margin, clipped by floor and cap strings read as percentages; a
        /// string that does not parse means no bound on that side. With no bounds the coupon is
        /// linear, and with both bounds the numeric overload is used.
        /// </summary>
        private double Power(Date pricing, Date fixing, double gearing, double margin, string f, string c, Index index)
        {
            double res = 0.0;
            double epsilon = 1e-6;
            double floor = double.NegativeInfinity;
            double cap = double.PositiveInfinity;
            bool f_is_d = double.TryParse(f, out floor);
            floor /= 100.0;
            bool cap_is_d = double.TryParse(c, out cap);
            cap /= 100.0;
            if (!cap_is_d && !f_is_d)
            {
                res = gearing * Forward(pricing, fixing, index) + margin;
            }
            else if (cap_is_d && !f_is_d)
            {
                // With a cap only, min(gI+m, cap) = cap − |g|×option at k=(cap−m)/g: a put when
                // g>0, a call when g<0. Example: cap 5%, margin 1%, g=2 gives a put at 2%. Gearing
                // within 1e-6 of zero is treated as deterministic.
                double rho = 0.0;
                if (gearing.EqualTo(0.0, epsilon))
                {
                    rho = System.Math.Max(cap - margin, 0.0);
                }
                else
                {
                    double k = (cap - margin) / gearing;
                    if (gearing > epsilon)
                        rho = Option(pricing, fixing, k, isCall: false, index: index);
                    else
                        rho = Option(pricing, fixing, k, isCall: true, index: index);
                    rho *= System.Math.Abs(gearing);
                }
                res = cap - rho;
            }
            else if (!cap_is_d && f_is_d)
            {
                // With a floor only, max(gI+m, floor) = floor + |g|×option at k=(floor−m)/g: a
                // call when g>0, a put when g<0.
                double rho = 0.0;
                if (gearing.EqualTo(0.0, epsilon))
                {
                    rho = System.Math.Max(margin - floor, 0.0);
                }
                else
                {
                    double k = (floor - margin) / gearing;
                    if (gearing > epsilon)
                        rho = Option(pricing, fixing, k, isCall: true, index: index);
                    else
                        rho = Option(pricing, fixing, k, isCall: false, index: index);
                    rho *= System.Math.Abs(gearing);
                }
                res = floor + rho;
            }
            else
                res = Power(pricing, fixing, gearing, margin, floor, cap, index);
            return res;
        }

        /// <summary>
        /// This is the collar floor + max(gI+m−floor, 0) − max(gI+m−cap, 0), built as a call spread
        /// for g&gt;0 or a put spread with −g for g&lt;0. If floor ≥ cap, cap is returned. With
        /// zero gearing the margin is clamped: floor 1%, cap 5%, margin 3% gives call_1=0.02,
        /// call_2=0, result 3%.
        /// </summary>
        private double Power(Date pricing, Date fixing, double gearing, double margin, double floor, double cap, Index index)
        {
            double res = 0.0, epsilon = 1e-6;
            double low = floor - margin;
            double up = cap - margin;
            if (floor < cap)
            {
                double call_1, call_2;
                if (gearing.EqualTo(0.0, epsilon))
                {
                    if (low >= 0.0)
                        call_1 = 0.0;
                    else if (low.EqualTo(0.0, epsilon))
                        call_1 = 0.0;
                    else
                        call_1 = -low;
                    if (up >= 0.0)
                        call_2 = 0.0;
                    else if (up.EqualTo(0.0, epsilon))
                        call_2 = 0.0;
                    else
                        call_2 = -up;
                    res = call_1 - call_2;
                }
                else
                {
                    double k;
                    if (gearing > epsilon)
                    {
                        k = low / gearing;
                        call_1 = Option(pricing, fixing, k, isCall: true, index: index);
                        k = up / gearing;
                        call_2 = Option(pricing, fixing, k, isCall: true, index: index);
                        res = gearing * (call_1 - call_2);
                    }
                    else
                    {
                        k = low / gearing;
                        call_1 = Option(pricing, fixing, k, isCall: false, index: index);
                        k = up / gearing;
                        call_2 = Option(pricing, fixing, k, isCall: false, index: index);
                        res = -gearing * (call_1 - call_2);
                    }
                }
                res += floor;
            }
            else
                res = cap;
            return res;
        }
    }
}
