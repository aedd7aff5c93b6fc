/*
 * Prices exotic bonds and two-leg exotic swaps by Monte Carlo, and turns its string settings into
 * random generators, Brownian path schemes and least-squares tools. Each pricing call wraps the
 * unpaid cash flows in MCLeg objects, picks a plain or a barrier exotic wrapper depending on
 * whether the discrete barrier is empty, and gathers cash-flow, call-monitoring and redemption
 * times into the shared TimeGrid builder. The grid has to be finished before the generator
 * dimension (factors times steps) is fixed and before the model and legs receive it; regression
 * for a callable trade runs next, and only then the pricing paths. After averaging, every
 * discounted flow is rebased to the settlement date and totals, expected maturity and
 * early-redemption frequency are written to the report.
 */
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Solvers;
using TalriTia.Trades;
using TalriTia.Market;
using System;
using System.Linq;
using System.Collections.Generic;

namespace TalriTia.Valuation
{
    public class MCEngine : Method
    {
        public int NumberSimulations { get; set; }
        public string RandomNumberType { get; set; }
        public string SobolDirection { get; set; }
        public int PseudoRandomSeed { get; set; }
        public int SobolSkip { get; set; }
        public int PseudoRandomSkip { get; set; }
        public string BrownianPathType { get; set; }
        public int LSMCSimulations { get; set; }
        public string RegressionFunctionType { get; set; }
        public string RegressionAlgorithm { get; set; }
        public double GMRESTolerance { get; set; }
        public int GMRESIteration { get; set; }
        public int PolynomialOrder { get; set; }
        public GenericTimeGridBuilder TimeGrid { get; set; }

        public override BondPricingReport CalculateBond(Date pricingDate, Date settlDate, Bond bond)
        {
            // One tolerance serves twice: as the grid builder's point-merging epsilon and as the
            // margin by which a path's effective maturity must fall short of the full maturity to
            // count as early.
            double eps = 1e-8;

            Model model = bond.Model();
            // Simulation settings are read from the trade's own method object, while the time grid
            // builder comes from this instance.
            MCEngine method = (MCEngine)bond.Method();
            ExoticBond trade = (ExoticBond)bond;
            YieldCurve discountCurve = bond.DiscountCurve();
            ZeroCurve zeroCurve = discountCurve.ZeroCurve();

            bool storeData = trade.GetOutputBoundaries();

            Leg leg = bond.Leg();
            // Only cash flows not yet paid take part; this same array feeds the MCLeg, the
            // redemption setup and the time grid, so they stay aligned.
            CashFlow[] legEffCashFlows = leg.CashFlows().Where(flow => !flow.IsPaid()).ToArray();

            MCLeg underlyingLeg = new MCLeg(bond.Currency, leg, model, pricingDate, legEffCashFlows);

            SingleBarrier barrier = new SingleBarrier(trade.DiscreteBarrier, model, pricingDate);
            MCExoticBond legDG;
            // An empty barrier gives the plain exotic wrapper; any other barrier gives the barrier
            // variant that switches coupons on or off along each path.
            if (barrier.IsEmpty())
            {
                legDG = new MCExoticBond(underlyingLeg);
            }
            else
            {
                legDG = new MCBarrierBond(underlyingLeg, barrier);
            }
            legDG.SetOutputBoundaries(storeData);

            legDG.SetRedemptionPayments(trade, legEffCashFlows, pricingDate, model);

            var tg = TimeGrid;
            // TimeGrid is a property reused by every call, so points left from an earlier pricing
            // are cleared before new ones are added.
            tg.Reset();
            tg.SetEpsilon(eps);
            tg.AddCashFlows(legEffCashFlows, pricingDate, 0);

            legDG.SetTARN(trade, legEffCashFlows, pricingDate);
            BermudanClause call = trade.BermudanCall;
            // Any caller side other than the exact string "Receiver" is treated as the payer side,
            // with flag -1.
            double flag = call.CallerSide == "Receiver" ? 1.0 : -1.0;
            BermudanMonitoring[] monitoringDates = call.BermudanSchedule;
            int nDates = monitoringDates.Length;

            List<double> times = new List<double>();
            List<double> timesRed = new List<double>();
            List<double> rebate = new List<double>();
            ModelDayCounter dayCounter = new ModelDayCounter();
            foreach (BermudanMonitoring date in monitoringDates)
            {
                // Only monitoring dates strictly after the pricing date and flagged Include are
                // kept; the three lists stay index-aligned, and with none left the call receives
                // empty arrays.
                if (date.Monitoring > pricingDate && date.Include)
                {
                    times.Add(dayCounter.YearFraction(pricingDate, date.Monitoring));
                    timesRed.Add(dayCounter.YearFraction(pricingDate, date.Redemption));
                    rebate.Add(date.Rebate);
                }
            }

            double[] x = times.ToArray();
            double[] y = timesRed.ToArray();
            double[] r = rebate.ToArray();

            // Monitoring and redemption times become grid points so that the path is observed
            // exactly at each call decision and its redemption.
            tg.AddGrid(x);
            tg.AddGrid(y);
            legDG.SetCall(x, y, r, flag, model, method);
            // Extend and Clean finalise the grid only after every point, including those from
            // SetCall, has been added; the grid is read just below.
            tg.Extend();
            tg.Clean();

            double[] timeGrid = tg.TimeGrid();
            // nTimes counts steps, not points: 11 grid points give 10 steps, and with 2 factors
            // the generator draws 20 numbers per path.
            int nTimes = timeGrid.Length - 1;
            int dimension = model.NumberFactors();
            RandomSequence rsg = method.RandomGenerator(dimension * nTimes);
            model.SetMonteCarloSimulation(method);
            // The model and the leg payoffs get the same finished grid before any path is built,
            // so path indices and payoff times match.
            model.SetTimeGrid(timeGrid, false);
            underlyingLeg.SetTimeGrid(timeGrid, pricingDate);

            if (legDG.IsCallable())
            {
                // For a callable trade the regression runs with the same generator before the
                // pricing loop; a non-callable trade skips it.
                legDG.Regress(model, rsg, zeroCurve);
            }

            int nSims = method.NumberSimulations;
            double T = legDG.Maturity();
            double expMat = 0.0;
            int nEarly = 0;
            // Each path runs in a fixed order: draw numbers, build the model path, evaluate the
            // cash flows on it, then discount and accumulate them; the effective maturity is read
            // afterwards because it depends on what that path triggered.
            for (int i = 1; i <= nSims; i++)
            {
                rsg.NextSequenceReal(out double[] rndm);
                model.BuildMonteCarloPath(rndm);
                legDG.CalculateCashFlows(model);
                legDG.DiscountAccumulate(model);
                double effMat = legDG.EffectiveMaturity();
                expMat += effMat;
                // A path ending at 3.0 on a 5.0-year trade counts as early; one ending at 5.0 does
                // not.
                if (effMat < T - eps)
                {
                    nEarly++;
                }
            }

            // Turns the values accumulated over all paths into averages over nSims before present
            // values are taken.
            legDG.Average(nSims);

            legDG.UnderlyingLegPV(out double[] uDisCf, discountCurve);
            legDG.ExoticLegPV(out double[] cf, discountCurve);
            expMat /= nSims;

            double settlDF = discountCurve.P(settlDate);

            double totU = 0.0;
            double totC = 0.0;
            for (int i = 0; i < uDisCf.Length; i++)
            {
                // Dividing by the settlement discount factor restates each value at the settlement
                // date: with a factor of 0.99, a PV of 99 becomes 100.
                uDisCf[i] /= settlDF;
                cf[i] /= settlDF;
                totU += uDisCf[i];
                totC += cf[i];
            }

            BondPricingReport report = new BondPricingReport("Leg", pricingDate, settlDate);
            // The headline PV is the exotic total; the underlying total appears only in the
            // detailed report.
            report.PV = totC;
            report.Currency = bond.Currency;

            // Totals, cash-flow tables and maturity statistics are filled only when the bond asks
            // for the full calculation.
            if (bond.GetCalculateAll())
            {
                // Totals
                double acc = leg.Accrued();
                double dirty = totU;
                report.UnderlyingTotals.Dirty = dirty;
                // Clean is dirty less the leg's accrued amount; the same accrued figure is taken
                // off the exotic total below.
                report.UnderlyingTotals.Clean = dirty - acc;
                report.UnderlyingTotals.Accrued = acc;

                // CashFlows
                report.UnderlyingCashFlows = report.ReportFutureCashFlows(pricingDate, bond.Leg(), uDisCf.ToObject(), false);

                // Exotic totals
                report.ExoticTotals.Dirty = totC;
                report.ExoticTotals.Clean = totC - acc;
                report.ExoticTotals.Accrued = acc;

                // Exotic cash flows
                report.ExoticCashFlows = report.ReportFutureCashFlows(pricingDate, bond.Leg(), cf.ToObject(), false);

                // Maturity is the pay date of the leg's last cash flow, taken from all its flows,
                // paid ones included.
                Date maturity = leg.CashFlows().Back().Pay;
                report.Maturity = maturity;
                double effMat = expMat;
                // The average effective maturity in years becomes a date by counting 365 days per
                // year and truncating: 2.5 years gives 912 days after the pricing date.
                Date expMaturity = pricingDate + (int)(365.0 * effMat);

                report.TimeToMaturity = dayCounter.YearFraction(pricingDate, maturity);
                report.ExpectedMaturity = expMaturity;
                report.TimeToExpectedMaturity = effMat;
                // Given as a percentage: 250 early paths out of 1000 gives 25.
                report.EarlyRedemptionProbability = (double)nEarly / (double)nSims * 100.0;
            }
            return report;
        }

        /// <summary>
        /// Follows the same steps as the bond pricing, but carries two legs side by side and
        /// reports each leg plus their sum.
        /// </summary>
        public override SwapPricingReport CalculateSwap(Date pricingDate, Date settlDate, Swap swap)
        {
            double eps = 1e-8;

            Model model = swap.Model();
            MCEngine method = (MCEngine)swap.Method();
            ExoticSwap trade = (ExoticSwap)swap;
            YieldCurve discountCurve = swap.DiscountCurve();
            ZeroCurve zeroCurve = discountCurve.ZeroCurve();

            bool storeData = trade.GetOutputBoundaries();

            Leg leg1 = swap.Leg1();
            CashFlow[] legEffCashFlows1 = leg1.CashFlows().Where(flow => !flow.IsPaid()).ToArray();
            MCLeg underlyingLeg1 = new MCLeg(swap.Currency, leg1, model, pricingDate, legEffCashFlows1);
            Leg leg2 = swap.Leg2();
            CashFlow[] legEffCashFlows2 = leg2.CashFlows().Where(flow => !flow.IsPaid()).ToArray();
            MCLeg underlyingLeg2 = new MCLeg(swap.Currency, leg2, model, pricingDate, legEffCashFlows2);

            SingleBarrier barrier = new SingleBarrier(trade.DiscreteBarrier, model, pricingDate);
            MCExoticSwap swapDG;
            if (barrier.IsEmpty())
            {
                swapDG = new MCExoticSwap(underlyingLeg1, underlyingLeg2);
            }
            else
            {
                swapDG = new MCBarrierSwap(underlyingLeg1, underlyingLeg2, barrier);
            }

            swapDG.SetOutputBoundaries(storeData);

            swapDG.SetRedemptionPayments(trade, legEffCashFlows1, legEffCashFlows2, pricingDate, model);

            var tg = TimeGrid;
            tg.Reset();
            tg.SetEpsilon(eps);
            tg.AddCashFlows(legEffCashFlows1, pricingDate, 0);
            // Both legs' flows go into one grid, tagged 0 for leg 1 and 1 for leg 2.
            tg.AddCashFlows(legEffCashFlows2, pricingDate, 1);

            // The TARN setup is given the first leg's cash flows only.
            swapDG.SetTARN(trade, legEffCashFlows1, pricingDate);
            BermudanClause call = trade.BermudanCall;
            double flag = call.CallerSide == "Receiver" ? 1.0 : -1.0;
            BermudanMonitoring[] monitoringDates = call.BermudanSchedule;
            int nDates = monitoringDates.Length;

            List<double> times = new List<double>();
            List<double> timesRed = new List<double>();
            List<double> rebate = new List<double>();
            ModelDayCounter dayCounter = new ModelDayCounter();
            foreach (BermudanMonitoring date in monitoringDates)
            {
                if (date.Monitoring > pricingDate && date.Include)
                {
                    times.Add(dayCounter.YearFraction(pricingDate, date.Monitoring));
                    timesRed.Add(dayCounter.YearFraction(pricingDate, date.Redemption));
                    rebate.Add(date.Rebate);
                }
            }

            double[] x = times.ToArray();
            double[] y = timesRed.ToArray();
            double[] r = rebate.ToArray();

            tg.AddGrid(x);
            tg.AddGrid(y);
            swapDG.SetCall(x, y, r, flag, model, method);
            tg.Extend();
            tg.Clean();

            double[] timeGrid = tg.TimeGrid();
            int nTimes = timeGrid.Length - 1;
            int dimension = model.NumberFactors();
            // The dimension is the factor count times the number of steps of the merged two-leg
            // grid.
            RandomSequence rsg = method.RandomGenerator(dimension * nTimes);
            model.SetMonteCarloSimulation(method);
            model.SetTimeGrid(timeGrid, false);
            underlyingLeg1.SetTimeGrid(timeGrid, pricingDate);
            // Both legs get the finished grid so each payoff can locate its times on the shared
            // path.
            underlyingLeg2.SetTimeGrid(timeGrid, pricingDate);

            if (swapDG.IsCallable())
            {
                swapDG.Regress(model, rsg, zeroCurve);
            }

            int nSims = method.NumberSimulations;
            double T = swapDG.Maturity();
            double expMat = 0.0;
            int nEarly = 0;
            for (int i = 1; i <= nSims; i++)
            {
                rsg.NextSequenceReal(out double[] rndm);
                model.BuildMonteCarloPath(rndm);
                swapDG.CalculateCashFlows(model);
                swapDG.DiscountAccumulate(model);
                // The effective maturity comes from the swap wrapper, so a barrier swap can report
                // a path that ended early.
                double effMat = swapDG.EffectiveMaturity();
                expMat += effMat;
                if (effMat < T - eps)
                {
                    nEarly++;
                }
            }

            swapDG.Average(nSims);

            swapDG.UnderlyingLegPV(out double[] underlyingDiscountedCf1, out double[] underlyingDiscountedCf2, discountCurve);

            swapDG.ExoticLegPV(out double[] exoticDiscountedCf1, out double[] exoticDiscountedCf2, discountCurve);

            expMat /= nSims;

            double settlDF = discountCurve.P(settlDate);

            double totUnderlying1 = 0.0;
            double totExotic1 = 0.0;
            // The loop bound is the underlying array length, and the exotic array of the same leg
            // is rebased with the same index.
            for (int i = 0; i < underlyingDiscountedCf1.Length; i++)
            {
                underlyingDiscountedCf1[i] /= settlDF;
                exoticDiscountedCf1[i] /= settlDF;
                totUnderlying1 += underlyingDiscountedCf1[i];
                totExotic1 += exoticDiscountedCf1[i];
            }

            double totUnderlying2 = 0.0;
            double totExotic2 = 0.0;
            for (int i = 0; i < underlyingDiscountedCf2.Length; i++)
            {
                underlyingDiscountedCf2[i] /= settlDF;
                exoticDiscountedCf2[i] /= settlDF;
                totUnderlying2 += underlyingDiscountedCf2[i];
                totExotic2 += exoticDiscountedCf2[i];
            }

            SwapPricingReport report = new SwapPricingReport();
            // The swap PV is the sum of the two exotic legs' rebased totals.
            double pv = totExotic1 + totExotic2;
            report.PV = pv;
            report.Currency = swap.Currency;

            if (swap.GetCalculateAll())
            {
                // Totals
                double acc1 = leg1.Accrued();
                double acc2 = leg2.Accrued();
                double acc = acc1 + acc2;
                double final = totUnderlying1 + totUnderlying2;
                // Index 0 holds the combined totals, 1 the first leg and 2 the second; each entry
                // gets dirty, clean and accrued in that order.
                report.UnderlyingTotals[0].SetValues(final, final - acc, acc);
                report.UnderlyingTotals[1].SetValues(totUnderlying1, totUnderlying1 - acc1, acc1);
                report.UnderlyingTotals[2].SetValues(totUnderlying2, totUnderlying2 - acc2, acc2);

                // CashFlows
                report.UnderlyingLeg1CashFlows = report.ReportFutureCashFlows(pricingDate, swap.Leg1(), underlyingDiscountedCf1.ToObject(), false);
                report.UnderlyingLeg2CashFlows = report.ReportFutureCashFlows(pricingDate, swap.Leg2(), underlyingDiscountedCf2.ToObject(), false);

                report.ExoticTotals[0].SetValues(pv, pv - acc, acc);
                report.ExoticTotals[1].SetValues(totExotic1, totExotic1 - acc1, acc1);
                report.ExoticTotals[2].SetValues(totExotic2, totExotic2 - acc2, acc2);

                // Exotic cash flows
                report.ExoticLeg1CashFlows = report.ReportFutureCashFlows(pricingDate, swap.Leg1(), exoticDiscountedCf1.ToObject(), false);
                report.ExoticLeg2CashFlows = report.ReportFutureCashFlows(pricingDate, swap.Leg2(), exoticDiscountedCf2.ToObject(), false);

                // The reported maturity comes from the first leg's last pay date only.
                Date maturity = leg1.CashFlows().Back().Pay;
                report.Maturity = maturity;
                double effMat = expMat;
                Date expMaturity = pricingDate + (int)(365.0 * effMat);

                report.TimeToMaturity = dayCounter.YearFraction(pricingDate, maturity);
                report.ExpectedMaturity = expMaturity;
                report.TimeToExpectedMaturity = effMat;
                report.EarlyRedemptionProbability = (double)nEarly / (double)nSims * 100.0;

                // The regression boundaries are attached to the swap report, and only in the full
                // calculation.
                report.MCBoundaries = swapDG.Boundaries();
            }
            return report;
        }

        /// <summary>
        /// Maps RandomNumberType to a generator of the given dimension; both Sobol variants use
        /// SobolDirection and skip SobolSkip points, differing only in the randomization flag,
        /// while the pseudo-random ones use PseudoRandomSkip. A null or unknown type ends in the
        /// exception.
        /// </summary>
        public RandomSequence RandomGenerator(int dimension)
        {
            RandomSequence rsg = null;
            switch (RandomNumberType)
            {
                case "Sobol":
                    rsg = new Sobol(dimension, SobolDirection, false);
                    rsg.Skip(SobolSkip);
                    break;
                case "RandomizedSobol":
                    rsg = new Sobol(dimension, SobolDirection, true);
                    rsg.Skip(SobolSkip);
                    break;
                case "MersenneTwister":
                    // The seed is cast to uint, so -1 becomes 4294967295; the JKiss case below
                    // takes no seed at all.
                    rsg = new MersenneTwister(dimension, (uint)PseudoRandomSeed, PseudoRandomSkip);
                    break;
                case "JKiss":
                    rsg = new JKiss(dimension, PseudoRandomSkip);
                    break;
                case "Lecuyer":
                    rsg = new Lecuyer(dimension, PseudoRandomSeed, PseudoRandomSkip);
                    break;
                default:
                    throw new Exception("Invalid random number generator type: " + RandomNumberType);
            }
            return rsg;
        }

        /// <summary>
        /// Returns a new scheme on each call, chosen by BrownianPathType; any other value, null
        /// included, throws.
        /// </summary>
        public SingleBrownianPath BrownianPath()
        {
            SingleBrownianPath scheme = null;
            switch (BrownianPathType)
            {
                case "Incremental":
                    scheme = new IncrementalBrownianPath();
                    break;
                case "BrownianBridge":
                    scheme = new BrownianBridgePath();
                    break;
                default:
                    throw new Exception("Invalid Brownian path type: " + BrownianPathType);
            }
            return scheme;
        }

        /// <summary>
        /// Returns the solver named by RegressionAlgorithm, built with the GMRES tolerance and
        /// iteration limits, and the basis functions for nFactors at PolynomialOrder, through the
        /// two out parameters.
        /// </summary>
        public void SetLSMC(int nFactors, out LeastSquaresSolver regression, out RegressionFunction[] regressionFunctions)
        {
            regression = LeastSquareFactory.Get(RegressionAlgorithm, GMRESTolerance, GMRESIteration);
            regressionFunctions = RegressionFunctionFactory.GetRegressionFunctions(nFactors, PolynomialOrder);
        }
    }
}
