/*
 * Configures and runs one-factor finite-difference valuations: its properties choose the spot
 * mesh, the time stepping scheme and optional grid rescaling. Bonds go to the convertible bond
 * pricer, while swaps are priced here by backward induction on a log-spot grid supplied by the
 * model, with a Bermudan exercise test at each remaining monitoring time. Alongside the total
 * value lattice, each coupon has its own lattice, evolved only between its fixing and payment
 * times and multiplied by its payoff when the step reaches the fixing time. Rescale moves all live
 * lattices onto a rebuilt grid, and PricingReport packages the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalriTia.Maths.Interpolations;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Settings read by both pricers; the TimeGrid builder is reset at the start of each valuation.
    /// </summary>
    public class PDE1F : TalriTia.Valuation.Method
    {
        //========================
        // Properties
        //========================
        public int SpotMesh { get; set; }
        /// <summary>
        /// Read by Scheme(); Theta applies to "Mixed" and "Rannacher", RannacherIndex only to
        /// "Rannacher".
        /// </summary>
        public string SchemeType { get; set; }
        public double Theta { get; set; }
        public int RannacherIndex { get; set; }
        /// <summary>
        /// Passed to model.SpotGrid to bound the log-spot grid.
        /// </summary>
        public double UpPercentile { get; set; }
        public double DownPercentile { get; set; }
        /// <summary>
        /// When set, the swap pricer rebuilds the spot grid at te once te has moved more than
        /// RescalingFrequency below the last rebuild time.
        /// </summary>
        public bool RescaleLattice { get; set; }
        public double RescalingFrequency { get; set; }

        //==================
        // aggregate
        //==================
        public GenericTimeGridBuilder TimeGrid { get; set; }
        
        //==================
        // bonds
        //==================
        public override BondPricingReport CalculateBond(Date pricingDate, Date settlDate, Bond bond)
        {
            // Any bond other than a ConvertibleBond throws, with its type in the message.
            BondPricingReport report = null;
            if (bond is ConvertibleBond)
                report = ConvertibleBondPDE.Calculate(pricingDate, settlDate, (ConvertibleBond)bond);
            else
                throw new Exception("PDE not implemented for bond of type " + bond.Type);
            return report;
        }

        //==================
        // swap
        //==================
        public override SwapPricingReport CalculateSwap(
            Date pricingDate,
            Date settlDate,
            Swap swap)
        {
            // Tolerance for matching grid times with fixing, payment and monitoring times.
            double timeEpsilon = 1.0e-8;
            Model model = swap.Model();
            ExoticSwap es = (ExoticSwap)swap;
            // Mesh, percentile, rescaling and scheme settings come from the swap's own method
            // object, while the time grid builder is this instance's.
            PDE1F pde = (PDE1F)swap.Method();
            YieldCurve yieldCurve = swap.DiscountCurve();
            ZeroCurve discCurve = yieldCurve.ZeroCurve();

            bool getOutputBoundaries = es.GetOutputBoundaries();

            Leg leg1 = swap.Leg1();
            CashFlow[] leg1CashFlows = leg1.CashFlows().Where(x => !x.IsPaid()).ToArray();
            // The payoff objects are indexed in step with the unpaid cash flows and with TFix(0)
            // and TPay(0), so index c addresses all three.
            var leg1Payoffs = model.SetPayoffs(leg1, leg1CashFlows, pricingDate);

            Leg leg2 = swap.Leg2();
            CashFlow[] leg2CashFlows = leg2.CashFlows().Where(x => !x.IsPaid()).ToArray();
            var leg2Payoffs = model.SetPayoffs(leg2, leg2CashFlows, pricingDate);

            GenericTimeGridBuilder timeGridBuilder = TimeGrid;
            timeGridBuilder.Reset();
            timeGridBuilder.SetEpsilon(timeEpsilon);
            // paydates go to single time step
            timeGridBuilder.AddCashFlows(leg1CashFlows, pricingDate, 0);
            // The last argument tags the leg, and TFix and TPay later return that leg's fixing and
            // payment times.
            timeGridBuilder.AddCashFlows(leg2CashFlows, pricingDate, 1);

            //===========================
            // option
            //===========================
            BermudanClause bermudan = es.BermudanCall;
            // "Receiver" gives +1 and any other side -1; the sign turns the exercise test into a
            // maximum from the caller's side.
            double callerSign = bermudan.CallerSide == "Receiver" ? 1.0 : -1.0;
            BermudanMonitoring[] list = bermudan.BermudanSchedule;
            int num = list.Length;
            var bcMonDates = new List<double>();
            var bcRedDates = new List<double>();
            var bcRebates = new List<double>();
            ModelDayCounter dc = new ModelDayCounter();
            for (int k = 0; k < num; k++)
            {
                BermudanMonitoring rec = list[k];
                // Only monitoring dates after pricingDate with Include set are kept, so bcNum
                // below indexes this filtered list, not the full schedule.
                if (rec.Monitoring > pricingDate && rec.Include)
                {
                    bcMonDates.Add(dc.YearFraction(pricingDate, rec.Monitoring));
                    bcRedDates.Add(dc.YearFraction(pricingDate, rec.Redemption));
                    bcRebates.Add(rec.Rebate);
                }
            }
            // time grid builder does not get CashFlow object
            // pick only relevant data and turn into arrays
            double[] bcMtimes = bcMonDates.ToArray();
            double[] bcRtimes = bcRedDates.ToArray();
            double[] bcDelta = bcRebates.ToArray();
            timeGridBuilder.AddGrid(bcMtimes);
            timeGridBuilder.AddGrid(bcRtimes);
            
            // boundaries
            PDEBoundary[] boundaries = new PDEBoundary[bcMtimes.Length];
            timeGridBuilder.Extend();
            timeGridBuilder.Clean();
            double[] tGrid = timeGridBuilder.TimeGrid();
            int jMax = tGrid.Length - 1;
            double tMax = timeGridBuilder.TMax();
            
            //======================================
            // 1-dim Spot Grids
            //======================================
            int nx = pde.SpotMesh;
            double XMax;
            double[] X = model.SpotGrid(tMax, nx, pde.DownPercentile, pde.UpPercentile, out XMax);

            //==============================
            // rescaling
            //==============================
            bool rescaleLattice = pde.RescaleLattice;
            double rescalingFrequency = pde.RescalingFrequency;
            double tRescale = tMax;

            //============================
            // generate pde
            //============================
            PDEScheme1F scheme = pde.Scheme();
            scheme.SetSize(nx, XMax);

            //==============================
            // boundary conditions at T
            //==============================
            double[] vOld = new double[nx + 1].Set(0.0);
            double[] vNew = new double[nx + 1].Set(0.0);

            int leg1N = leg1CashFlows.Length;
            double[] leg1TFix = timeGridBuilder.TFix(0);
            double[] leg1TPay = timeGridBuilder.TPay(0);
            // Each coupon lattice starts at 1.0 across the grid; evolved back from payment, it
            // carries a unit amount paid at tPay to earlier times.
            double[][] oldLeg1 = new double[leg1N][].Set(new double[nx + 1].Set(1.0));
            double[][] newLeg1 = new double[leg1N][].Set(new double[nx + 1].Set(1.0));
            
            int leg2N = leg2CashFlows.Length;
            double[] leg2TFix = timeGridBuilder.TFix(1);
            double[] leg2TPay = timeGridBuilder.TPay(1);
            double[][] oldLeg2 = new double[leg2N][].Set(new double[nx + 1].Set(1.0));
            double[][] newLeg2 = new double[leg2N][].Set(new double[nx + 1].Set(1.0));
            
            // accruals
            for (int k = 0; k < leg1N; k++)
            {
                double tFix = leg1TFix[k];
                // A coupon fixing at the last grid time adds its payoff straight into the terminal
                // values, without its unit lattice.
                if (tMax.EqualTo(tFix, timeEpsilon))
                {
                    double[] leg1Function = new double[nx + 1].Set(0.0);
                    leg1Payoffs[k].AddInitialBoundary(ref leg1Function, X);
                    for (int j = 0; j < nx + 1; j++) vOld[j] += leg1Function[j];
                }
            }
            for (int k = 0; k < leg2N; k++)
            {
                double tFix = leg2TFix[k];
                if (tMax.EqualTo(tFix, timeEpsilon))
                {
                    double[] leg2Function = new double[nx + 1].Set(0.0);
                    leg2Payoffs[k].AddInitialBoundary(ref leg2Function, X);
                    for (int j = 0; j < nx + 1; j++) vOld[j] += leg2Function[j];
                }
            }

            // initialize new to old
            vNew = vOld.Copy();

            //=============================
            // backward evolution
            //=============================
            for (int k = jMax; k >= 1; k--)
            {
                double ts = tGrid[k - 1];
                double te = tGrid[k];

                // rescaling lattice. this step ignores possible roll-over
                if (rescaleLattice && te < tRescale - rescalingFrequency)
                {
                    // Y lattice
                    double[] Y = model.SpotGrid(te, nx, pde.DownPercentile, pde.UpPercentile, out XMax);
                    // update PDE size
                    scheme.SetSize(nx, XMax);
                    // monotonic cubic interpolation
                    Rescale(ts, te, timeEpsilon, nx, X, Y, leg1TFix, leg1TPay, oldLeg1, newLeg1, leg2TFix, leg2TPay,
                        oldLeg2, newLeg2, vOld, vNew);
                    // update old lattice
                    X = Y.Copy();
                    // Later steps solve on Y, and tRescale moves to te so the next rebuild waits
                    // another RescalingFrequency.
                    tRescale = te;
                }

                // df(ts) / df(te) is needed for conditions
                double DF = discCurve.P(te) / discCurve.P(ts);
                vNew[0] = vOld[0] * DF;
                vNew[nx] = vOld[nx] * DF;
                double r_ = -Math.Log(DF);

                // reduction by time-stepping
                model.ReducePDE1F(ref vNew, vOld, X, ts, te, r_, scheme, jMax - k);

                // leg1 and leg2 pay-off functions
                for (int c = 0; c < leg1N; c++)
                {
                    double tPay = leg1TPay[c];
                    double tFix = leg1TFix[c];
                    // A coupon lattice is evolved on steps whose start ts lies between its fixing
                    // and payment times within timeEpsilon, then copied so the next step reads it.
                    if (ts < tPay - timeEpsilon && ts > tFix - timeEpsilon)
                    {
                        newLeg1[c][0] = oldLeg1[c][0] * DF;
                        newLeg1[c][nx] = oldLeg1[c][nx] * DF;
                        model.ReducePDE1F(ref newLeg1[c], oldLeg1[c], X, ts, te, r_, scheme, jMax - k);
                        oldLeg1[c] = newLeg1[c].Copy();
                    }
                    // At the fixing time, or at ts = 0 for a coupon whose fixing time is below
                    // timeEpsilon, the payoff times the coupon's unit lattice is added to the
                    // total value.
                    if (ts.EqualTo(tFix, timeEpsilon) || (tFix < timeEpsilon && ts.EqualTo(0.0, timeEpsilon)))
                    {
                        double[] doZeroPayFunction = new double[nx + 1].Set(0.0);
                        leg1Payoffs[c].AddInitialBoundary(ref doZeroPayFunction, X);
                        for (int j = 0; j < nx + 1; j++) vNew[j] += doZeroPayFunction[j] * newLeg1[c][j];
                    }
                }

                // Same treatment for the second leg.
                for (int c = 0; c < leg2N; c++)
                {
                    double tPay = leg2TPay[c];
                    double tFix = leg2TFix[c];
                    if (ts < tPay - timeEpsilon && ts > tFix - timeEpsilon)
                    {
                        newLeg2[c][0] = oldLeg2[c][0] * DF;
                        newLeg2[c][nx] = oldLeg2[c][nx] * DF;
                        model.ReducePDE1F(ref newLeg2[c], oldLeg2[c], X, ts, te, r_, scheme, jMax - k);
                        oldLeg2[c] = newLeg2[c].Copy();
                    }
                    if (ts.EqualTo(tFix, timeEpsilon) || (tFix < timeEpsilon && ts.EqualTo(0.0, timeEpsilon)))
                    {
                        double[] doZeroPayFunction = new double[nx + 1].Set(0.0);
                        leg2Payoffs[c].AddInitialBoundary(ref doZeroPayFunction, X);
                        for (int j = 0; j < nx + 1; j++) vNew[j] += doZeroPayFunction[j] * newLeg2[c][j];
                    }
                }

                // deal with bermudan exercise at ts
                if (bcMtimes.Contains(ts, out int bcNum, timeEpsilon))
                {
                    // discount price from payment dates to ts
                    double numeraire = discCurve.P(ts);

                    // futurePV = sum_{i>I}(PV_1 - PV_2)
                    double[] dol = new double[nx + 1].Set(0.0);
                    // The exercise amount sums the payoffs of coupons fixing exactly at ts, each
                    // discounted from its payment time to ts; coupons fixing at other times add
                    // zero.
                    for (int c = 0; c < leg1N; c++)
                    {
                        double[] doLegFunction = new double[nx + 1].Set(0.0);
                        double tFix = leg1TFix[c];
                        if (ts.EqualTo(tFix, timeEpsilon))
                            leg1Payoffs[c].AddInitialBoundary(ref doLegFunction, X);
                        double coeff = discCurve.P(leg1TPay[c]) / numeraire;

                        // aggregate into bermudan swap coefficients
                        for (int j = 0; j < nx + 1; j++) dol[j] += coeff * doLegFunction[j];
                    }

                    for (int c = 0; c < leg2N; c++)
                    {
                        double[] doLegFunction = new double[nx + 1].Set(0.0);
                        double tFix = leg2TFix[c];
                        if (ts.EqualTo(tFix, timeEpsilon))
                            leg2Payoffs[c].AddInitialBoundary(ref doLegFunction, X);
                        double coeff = discCurve.P(leg2TPay[c]) / numeraire;

                        // aggregate into bermudan swap coefficients
                        for (int j = 0; j < nx + 1; j++) dol[j] += coeff * doLegFunction[j];
                    }

                    // boundaries preserved after exercise
                    PDEBoundary pdeBoundary = null;
                    if (getOutputBoundaries)
                    {
                        pdeBoundary = new PDEBoundary();
                        pdeBoundary.Index = bcNum;
                        pdeBoundary.MonitoringTime = bcMtimes[bcNum];
                        pdeBoundary.ExplanatoryVariable = X.Copy();
                        pdeBoundary.ContinuationValue = new double[nx + 1];
                        pdeBoundary.ExerciseValue = new double[nx + 1];
                    }

                    // adjust with coefficients
                    // discount rebates from redemption time to ts
                    double myCoeff = discCurve.P(bcRtimes[bcNum]) / numeraire;
                    double tmp_ = bcDelta[bcNum] * myCoeff;
                    for (int j = 0; j < nx + 1; j++)
                    {
                        double tmp = callerSign * vNew[j];
                        double tmp_2 = tmp_ + callerSign * dol[j]; // callerSign defines if its inflow(+) or outflow(-)
                        // Both sides are taken in the caller's sign and the larger is kept: with
                        // callerSign -1, continuation 5, exercise amount 3 and no rebate, max(-3,
                        // -5) = -3, so vNew becomes 3.
                        vNew[j] = callerSign * Math.Max(tmp_2, tmp);
                        if (getOutputBoundaries)
                        {
                            // The recorded values are those compared before the maximum, in the
                            // caller's sign.
                            pdeBoundary.ContinuationValue[j] = tmp;
                            pdeBoundary.ExerciseValue[j] = tmp_2;
                        }
                    }

                    if (getOutputBoundaries)
                        boundaries[bcNum] = pdeBoundary;
                }

                // update old lattice
                if (k != 1) vOld = vNew.Copy();
            }

            double settlDF = yieldCurve.P(settlDate);
            LinearInterpolation instrument1 = new LinearInterpolation(1.0000000000000002e-14);
            instrument1.SetGrids(X, vNew);
            instrument1.SetExtrapolation("None");
            // The value at log-spot zero is divided by the settlement discount factor to move it
            // to settlement, e.g. 2.0 / 0.998 ≈ 2.004.
            double dirty = instrument1.Interpolate(0.0) / settlDF;

            SwapPricingReport pricingReport = PricingReport(pricingDate, leg1, leg2, dirty, leg1N, leg2N, swap.GetCalculateAll());
            // Attached whether or not output was requested, so slots that were not requested are
            // null.
            pricingReport.PDEBoundaries = boundaries;
            pricingReport.Currency = swap.Currency;
            return pricingReport;
        }

        /// <summary>
        /// Moves each live lattice from grid X to grid Y by monotone cubic interpolation with zero
        /// end slopes and constant extrapolation, writing the result into both the old and new
        /// arrays so the next step starts from regridded values. A coupon lattice is live while ts
        /// is before its payment time and not before its fixing time, within timeEpsilon.
        /// </summary>
        private void Rescale(
            double ts, double te, double timeEpsilon,
            int nx, double[] X, double[] Y,
            double[] leg1TFix, double[] leg1TPay, double[][] oldLeg1, double[][] newLeg1,
            double[] leg2TFix, double[] leg2TPay, double[][] oldLeg2, double[][] newLeg2,
            double[] oldV, double[] newV)
        {
            {
                int len = leg1TPay.Length;
                for (int c = 0; c < len; c++)
                {
                    double tPay = leg1TPay[c];
                    double tFix = leg1TFix[c];
                    if (ts < tPay - timeEpsilon)
                    {
                        if (ts.EqualTo(tFix, timeEpsilon) || (ts > tFix - timeEpsilon))
                        {
                            var lin = new MonotonicCubicSpline("FirstDerivative", 0.0, "FirstDerivative", 0.0);
                            lin.SetExtrapolation("Constant");
                            // Built from newLeg1[c], which matches oldLeg1[c] after the copy at
                            // the end of the coupon's last evolved step.
                            lin.SetGrids(X, newLeg1[c]);
                            for (int j = 0; j < nx + 1; j++)
                            {
                                double tmp = lin.Interpolate(Y[j]);
                                oldLeg1[c][j] = tmp;
                                newLeg1[c][j] = tmp;
                            }
                        }
                    }
                }
            }
            {
                int len = leg2TPay.Length;
                for (int c = 0; c < len; c++)
                {
                    double tPay = leg2TPay[c];
                    double tFix = leg2TFix[c];
                    if (ts < tPay - timeEpsilon)
                    {
                        if (ts.EqualTo(tFix, timeEpsilon) || ts > tFix - timeEpsilon)
                        {
                            var lin = new MonotonicCubicSpline("FirstDerivative", 0.0, "FirstDerivative", 0.0);
                            lin.SetExtrapolation("Constant");
                            lin.SetGrids(X, newLeg2[c]);
                            for (int j = 0; j < nx + 1; j++)
                            {
                                double tmp = lin.Interpolate(Y[j]);
                                oldLeg2[c][j] = tmp;
                                newLeg2[c][j] = tmp;
                            }
                        }
                    }
                }
            }

            // The total value lattice is always regridded, whatever the coupon states.
            var linear = new MonotonicCubicSpline("FirstDerivative", 0.0, "FirstDerivative", 0.0);
            linear.SetExtrapolation("Constant");
            linear.SetGrids(X, newV);
            for (int j = 0; j < nx + 1; j++)
            {
                double tmp = linear.Interpolate(Y[j]);
                oldV[j] = tmp;
                newV[j] = tmp;
            }
        }

        /// <summary>
        /// Sets PV to the dirty value. With calculateAll, it fills overall and per-leg accrued
        /// totals and cash flow reports, and "N/A" for the other fields; the exotic clean value is
        /// dirty minus total accrued, e.g. 2.5 - 0.3 = 2.2.
        /// </summary>
        private SwapPricingReport PricingReport(Date pricingDate, Leg leg1, Leg leg2, double dirty, int nLeg1, int nLeg2,
                                                bool calculateAll)
        {
            SwapPricingReport report = new SwapPricingReport();

            report.PV = dirty;
            if (calculateAll)
            {
                double leg1Accrued = leg1.Accrued();
                double leg2Accrued = leg2.Accrued();
                double totalAccrued = leg1Accrued + leg2Accrued;
                report.UnderlyingTotals[0].SetValues("N/A", "N/A", totalAccrued);
                report.UnderlyingTotals[1].SetValues("N/A", "N/A", leg1Accrued);
                report.UnderlyingTotals[2].SetValues("N/A", "N/A", leg2Accrued);

                // One "N/A" per cash flow is passed for the not-defaulted column.
                object[] lag1NotDefaulted = new object[nLeg1].Set("N/A");
                object[] leg2NotDefaulted = new object[nLeg2].Set("N/A");
                
                report.UnderlyingLeg1CashFlows = report.ReportFutureCashFlows(pricingDate, leg1, lag1NotDefaulted, false);
                report.UnderlyingLeg2CashFlows = report.ReportFutureCashFlows(pricingDate, leg2, leg2NotDefaulted, false);
                report.ExoticTotals[0].SetValues(dirty, dirty - totalAccrued, totalAccrued);
                report.ExoticTotals[1].SetValues("N/A", "N/A", leg1Accrued);
                report.ExoticTotals[2].SetValues("N/A", "N/A", leg2Accrued);

                // The exotic cash flow reports reuse the underlying ones.
                report.ExoticLeg1CashFlows = report.UnderlyingLeg1CashFlows;
                report.ExoticLeg2CashFlows = report.UnderlyingLeg2CashFlows;
                report.ExpectedMaturity = "N/A";
                report.EarlyRedemptionProbability = "N/A";
            }

            return report;
        }

        /// <summary>
        /// Returns a new scheme for SchemeType on each call; "Crank-Nicholson" is MixedScheme with
        /// theta 0.5, "Mixed" uses Theta, and any other string throws.
        /// </summary>
        public PDEScheme1F Scheme()
        {
            PDEScheme1F scheme = null;
            switch (SchemeType)
            {
                case "Explicit":
                    scheme = new ExplicitScheme();
                    break;
                case "Implicit":
                    scheme = new ImplicitScheme();
                    break;
                case "Mixed":
                    scheme = new MixedScheme(Theta);
                    break;
                case "Crank-Nicholson":
                    scheme = new MixedScheme(0.5);
                    break;
                case "Rannacher":
                    scheme = new RannacherScheme(Theta, RannacherIndex);
                    break;
                default:
                    throw new Exception("Invalid PDE scheme type: " + SchemeType);
            }
            return scheme;
        }
    }

    /// <summary>
    /// Exercise data for one Bermudan monitoring time: its index among the remaining dates, its
    /// time, a copy of the log-spot grid then in use, and the continuation and exercise values per
    /// node in the caller's sign.
    /// </summary>
    public class PDEBoundary
    {
        public int Index { get; set; }
        public double MonitoringTime { get; set; }
        public double[] ExplanatoryVariable { get; set; }
        public double[] ContinuationValue { get; set; }
        public double[] ExerciseValue { get; set; }
    }
}
