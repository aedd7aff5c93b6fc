/*
 * Prices a convertible bond by solving a one-factor equity PDE backward in time on a log-spot
 * grid, with default entering through a survival probability at each node and a drop in the stock
 * on default. Calculate gathers the quote, model and handler objects and builds one time grid from
 * cash flow, conversion, put, call and dividend times. InitialBoundary then sets the values at the
 * last grid time, and Reduce is called once per step back to the first grid time. The methods
 * share oldV and newV through ref arguments: each step reads oldV, writes newV, then copies newV
 * into oldV. The price is read off the final lattice at log-spot zero.
 */
using System;
using System.Linq;
using TalriTia.Maths.Interpolations;
using TalriTia.Maths.Solvers;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Static pricer; PDE1F.CalculateBond sends ConvertibleBond instances here.
    /// </summary>
    public class ConvertibleBondPDE
    {
        /// <summary>
        /// Handed to the time grid builder, and used in Reduce as the margin when comparing spots
        /// with the conversion threshold.
        /// </summary>
        private const double timeEpsilon = 1.0e-8;
        private const double spotEpsilon = 1.0e-8;

        /// <summary>
        /// The casts throw unless the bond's model is a DefaultModel and its method a PDE1F. The
        /// report's PV is the leg-signed dirty value on 100 of face.
        /// </summary>
        public static BondPricingReport Calculate(
            Date pricingDate,
            Date settlDate,
            ConvertibleBond cb)
        {
            ConvertibleBondQuote quote = cb.Quote();
            DefaultModel model = (DefaultModel)cb.Model();
            PDE1F method = (PDE1F)cb.Method();

            Leg leg = quote.Leg();
            ConvertibleClause clauses = quote.Clauses;
            SpotEquity equity = model.Equity();
            LocalVolatility volModel = model.Volatility();
            ZeroCurve discCurve = cb.DiscountCurve().ZeroCurve();
            DefaultIntensity intensity = model.DefaultIntensityModel();
            Dividend divModel = model.DividendModel();
            // Done before SetTimes, ScaleSpot and ScaleLattice are called on the same dividend
            // model.
            divModel.SetDiscountCurve(discCurve);

            double jump = model.JumpOnDefault;
            double faceValue = 100.0;
            double RR = quote.RecoveryRate;
            bool cpnOnDefault = quote.CouponOnDefault;
            // When the quote and stock currencies differ, Reduce adds FX variance and an FX
            // correlation cross term to the diffusion.
            bool stockIsForeign = quote.Currency != equity.Currency;

            // Paid cash flows are dropped, so only future flows shape the grid and the handlers.
            CashFlow[] cashFlows = cb.CashFlows().Where(c => !c.IsPaid()).ToArray();
            Index[] indexes = leg.Indexes();
            Analytic calc = new Analytic();
            double[] expectedCoupons = calc.ExpectedCoupons(pricingDate, cashFlows, indexes, model);

            CashFlowHandler cashFlowHandler = new CashFlowHandler(cashFlows, expectedCoupons, pricingDate);
            ConversionHandler conversionHandler = new ConversionHandler(clauses.Conversion, pricingDate);
            PutHandler putHandler = new PutHandler(clauses.Put, pricingDate);
            CallHandler callHandler = new CallHandler(clauses.Call, pricingDate, model, faceValue);

            double[] divDates, divValues;
            divModel.SetTimes(pricingDate, out divDates, out divValues);

            GenericTimeGridBuilder timeGridBuilder = method.TimeGrid;
            // The builder is held by the method object, so it is reset before this valuation's
            // times are added.
            timeGridBuilder.Reset();
            timeGridBuilder.SetEpsilon(timeEpsilon);
            // Cash flow, conversion, put, call and dividend times all go into one grid, so Reduce
            // can apply each event at a grid time.
            timeGridBuilder.AddCashFlows(cashFlows, pricingDate, 0);
            timeGridBuilder.AddGrid(conversionHandler.TimeGrid());
            timeGridBuilder.AddGrid(putHandler.TimeGrid());
            timeGridBuilder.AddGrid(callHandler.TimeGrid());
            timeGridBuilder.AddGrid(divDates);
            timeGridBuilder.Extend();
            timeGridBuilder.Clean();
            double[] tGrid = timeGridBuilder.TimeGrid();
            double tMax = timeGridBuilder.TMax();
            int jMax = tGrid.Length - 1;
            // Reduce reads these per step as Variance(k - 1, j) and SurvivalProbability(k - 1, k),
            // so both must index the same grid.
            volModel.SetTimeGrid(tGrid);
            intensity.SetTimeGrid(tGrid);

            //======================================
            // 1-dim Spot Grids
            //======================================
            int nx = method.SpotMesh;
            double XMax;
            // X is a log grid of nx + 1 points spanning the given percentiles out to tMax, and Ex
            // = exp(X) is the spot multiplier at each node.
            double[] X = model.SpotGrid(tMax, nx, method.DownPercentile, method.UpPercentile, out XMax);

            //==============================
            // generate PDE
            //==============================
            PDEScheme1F pde = method.Scheme();
            pde.SetSize(nx, XMax);

            //==============================
            // initalize
            //==============================
            double[] oldV = new double[nx + 1];
            // oldV holds values at the later end of a step and newV at the earlier end.
            double[] newV = new double[nx + 1];
            double[] Ex = new double[nx + 1];

            // spot grid
            for (int j = 0; j < nx + 1; j++)
                Ex[j] = Math.Exp(X[j]);

            double equitySpot = model.EquitySpot();
            double repoRate = equity.RepoRate;

            //==============================
            // initial condition at T
            //==============================
            double cr = cb.Clauses.Conversion.CurrentRatio;
            // In InitialBoundary the type "Mandatory" makes the terminal value the conversion
            // value.
            string lastConvType = cb.Clauses.Conversion.LastConversionType;
            InitialBoundary(tMax, Ex, nx, discCurve, faceValue, RR, model, divModel,
                cashFlowHandler, callHandler, putHandler, conversionHandler, lastConvType, cr, ref oldV);

            //==============================
            // backward evolution
            //==============================
            for (int k = jMax; k >= 1; k--)
            {
                // Step k moves the lattice from tGrid[k] back to tGrid[k - 1]; after k = 1, newV
                // holds values at the first grid time.
                Reduce(k, tGrid, jMax, Ex, nx, discCurve, faceValue, RR, model, volModel,
                    divModel, intensity, pde, cashFlowHandler, callHandler, putHandler,
                    conversionHandler, stockIsForeign, cpnOnDefault, cr, ref oldV, ref newV);
            }

            // report
            ConvertibleBondPricingReport report = new ConvertibleBondPricingReport("Net", pricingDate, settlDate);
            double sign = leg.Sign();
            LinearInterpolation instrument = new LinearInterpolation(1.0000000000000002e-14);
            instrument.SetGrids(X, newV);
            instrument.SetExtrapolation("None");
            // X = 0 is the node where Ex = 1, whose spot at the first grid time ts is equitySpot *
            // exp(-repoRate * ts) / P(ts) before dividend scaling.
            double dirty = sign * instrument.Interpolate(0.0);
            double accrued = leg.Accrued();
            report.BondFloor = "Implement bond floor";

            report.PV = dirty;
            return report;
        }

        /// <summary>
        /// Fills oldV with terminal values. Example: face 100, dcf 0.5 and paymentTime 0.04 give a
        /// mandatory amount of 100 * (1 + 0.02) = 102 before call, put and conversion.
        /// </summary>
        private static void InitialBoundary(
            double tMax, double[] Ex, int nx, ZeroCurve discCurve, double faceValue, double RR,
            DefaultModel model, Dividend divModel, CashFlowHandler cashFlowHandler,
            CallHandler callHandler, PutHandler putHandler, ConversionHandler conversionHandler,
            string convType, double Cr, ref double[] oldV)
        {
            double equitySpot = model.EquitySpot();
            double repoRate = model.Equity().RepoRate;
            double[] spots = new double[nx + 1];
            // c_ carries today's spot to tMax at the curve rate less repo.
            double c_ = equitySpot * Math.Exp(-repoRate * tMax) / discCurve.P(tMax);

            for (int j = 0; j < nx + 1; j++)
                spots[j] = c_ * Ex[j];
            divModel.ScaleSpot(ref spots, tMax);

            cashFlowHandler.Get(tMax, out double paymentTime, out double payoff, out double dcf);
            double payoffAmount = faceValue * dcf * payoff;

            conversionHandler.Get(tMax, out bool existsConv, out double conversionDate);
            double convCpn = conversionHandler.ConversionCoupon(payoffAmount);
            double putValue = putHandler.PutValue(tMax, payoffAmount, out bool existsPut);
            double callValue = callHandler.CallPrice(tMax, payoffAmount, out bool existsCall, out double callDate, out string isSoft);
            double mandatoryAmount = faceValue * (1.0 + paymentTime * dcf);

            for (int j = 0; j < nx + 1; j++)
            {
                double spot = spots[j];
                double bondValue = mandatoryAmount;
                const double eps = 1.0e-8;
                // A "Hard" call caps every node; otherwise the call only caps nodes whose spot
                // exceeds the handler's callDate value by more than eps.
                if (existsCall && (spot > callDate + eps || isSoft == "Hard"))
                    bondValue = Math.Min(callValue, bondValue);
                // The put comes after the call, so where both exist the put price floors the
                // capped value.
                if (existsPut)
                    bondValue = Math.Max(putValue, bondValue);

                double conversionValue = Cr * spot + convCpn;
                // "Mandatory" replaces the bond value with the conversion value at every node,
                // overriding call and put.
                if (convType != "Mandatory" && existsConv && spot > conversionDate + eps)
                    bondValue = Math.Max(conversionValue, bondValue);
                else if (convType == "Mandatory")
                    bondValue = conversionValue;

                oldV[j] = bondValue;
            }
            divModel.ScaleLattice(ref oldV, tMax, spots, true);
        }

        /// <summary>
        /// One backward step from te = tGrid[k] to ts = tGrid[k - 1]: diffusion with
        /// default-adjusted discount and drift, then the payment and default payout at ts, then
        /// call, put and conversion in that order.
        /// </summary>
        private static void Reduce(
            int k, double[] tGrid, int nt, double[] Ex, int nx, ZeroCurve discCurve, double faceValue, double RR,
            DefaultModel model, LocalVolatility volModel, Dividend divModel, DefaultIntensity intensity,
            PDEScheme1F scheme, CashFlowHandler cashFlowHandler, CallHandler callHandler, PutHandler putHandler,
            ConversionHandler conversionHandler, bool stockIsForeign, bool cpnOnDefault, double Cr,
            ref double[] oldV, ref double[] newV)
        {
            double equitySpot = model.EquitySpot();
            double repoRate = model.Equity().RepoRate;
            double phi = model.JumpOnDefault;
            double phi_ = 1.0 - phi;
            double[] ito = new double[nx + 1];
            double[] drift = new double[nx + 1];
            double[] spots = new double[nx + 1];
            double[] tmp = new double[nx + 1];
            double[] p = new double[nx + 1];
            double ts = tGrid[k - 1];
            double te = tGrid[k];
            double dt = te - ts;
            // The two edge nodes are only discounted by DF rather than solved.
            double DF = discCurve.P(te) / discCurve.P(ts);
            double c_ = equitySpot * Math.Exp(-repoRate * ts) / discCurve.P(ts);

            //============================
            // boundary conditions
            //============================
            for (int j = 0; j < nx + 1; j++) spots[j] = c_ * Ex[j];
            divModel.ScaleSpot(ref spots, ts);

            // smooth put and call prices
            newV[0] = oldV[0] * DF;
            newV[nx] = oldV[nx] * DF;

            // drift and discount are adjusted by jump at zero
            double disc_ = Math.Log(discCurve.P(ts) / discCurve.P(te));
            intensity.SurvivalProbability(out p, k - 1, k, spots);
            for (int j = 0; j < nx + 1; j++)
            {
                // Integrated intensity over the step at this node: p 0.99 gives lambda ≈ 0.01005,
                // so tmp is disc_ + 0.01005, and with JumpOnDefault 0.3 the drift term is about
                // 0.003.
                double lambda = -Math.Log(p[j]);
                tmp[j] = disc_ + lambda;
                drift[j] = phi * lambda;
            }

            // stock is denominated in a foreign currency
            double rho2 = 0.0;
            double fxVar = 0.0;
            if (stockIsForeign)
            {
                double fxVol = model.FXVolatility;
                double fxRho = model.FXCorrelation;
                fxVar = fxVol * fxVol * dt;
                rho2 = Math.Sqrt(fxVar) * fxRho;
            }
            for (int j = 0; j < nx + 1; j++)
            {
                double var = volModel.Variance(k - 1, j);
                // Half the step variance of the combined equity and FX move, var + 2 * rho *
                // sqrt(var * fxVar) + fxVar; with no FX and var 0.04 it is 0.02.
                ito[j] = 0.5 * (var + 2.0 * rho2 * Math.Sqrt(var) + fxVar);
            }

            // reduction by time-stepping
            scheme.Evolve(ref newV, oldV, ito, drift, tmp, nt - k);

            // cash flows
            cashFlowHandler.Get(ts, out double paymentTime, out double payoff, out double dcf);
            double faceTimesPayoff = faceValue * dcf * payoff;
            double faceTimesSign = faceValue * dcf * paymentTime;
            double accrued = cpnOnDefault ? faceTimesPayoff : 0.0;

            // call and put prices and flags at left hand side of division time
            double callPrice = callHandler.CallPrice(ts, faceTimesPayoff, out bool callExists, out double callDate, out string isSoft);
            double putPrice = putHandler.PutValue(ts, faceTimesPayoff, out bool putExists);
            conversionHandler.Get(ts, out bool convExists, out double convDate);
            double convCpn = conversionHandler.ConversionCoupon(faceTimesPayoff);
            // Recovery claim, e.g. 0.4 * 100 = 40 with no accrued coupon.
            double n_ = RR * (faceValue + accrued);

            for (int j = 0; j < nx + 1; j++)
            {
                double spot = spots[j];
                double tmp_ = 1.0 - p[j];
                double survProb = phi_ * spot;
                
                // On default the holder takes the larger of recovery and converting the dropped
                // stock: Cr 2, spot 50 and JumpOnDefault 0.3 give 2 * 35 = 70 > 40, weighted into
                // the node by 1 - p.
                double pv_ = Math.Max(n_, Cr * survProb);
                double newV_ = newV[j] + faceTimesSign + tmp_ * pv_;

                // check for call-date and age
                if (callExists)
                    newV_ = callHandler.OptimumValue(newV_, spot, ito[j], dt, disc_, repoRate, convCpn, Cr, callPrice,
                        callDate, isSoft);

                // check for put-date
                if (putExists)
                    newV_ = Math.Max(putPrice, newV_);

                // check for convertibility and age
                if (convExists && spot > convDate + timeEpsilon)
                    newV_ = Math.Max(Cr * spot + convCpn, newV_);

                newV[j] = newV_;
            }
            divModel.ScaleLattice(ref newV, ts, spots, true);
            // On the last step newV is left as the result Calculate reads; otherwise oldV gets a
            // copy so the next step reads it while writing newV.
            if (k != 1) oldV = newV.Copy();
        }
    }
}
