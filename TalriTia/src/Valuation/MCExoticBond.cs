/*
 * Values an exotic bond leg by Monte Carlo on top of the plain leg simulation, adding a target
 * redemption (TARN) knock-out, a caller's early redemption fitted by least-squares Monte Carlo,
 * and a principal paid at early termination. Regress runs first on its own paths and fits,
 * backwards from the last call date, one coefficient set per call date. Each pricing path then
 * needs CalculateCashFlows, which copies the base coupons and cuts them after a knock-out or call,
 * followed by DiscountAccumulate, which adds discounted flows to running sums and clears the call
 * state. Average turns the sums into means.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static System.Math;
using static TalriTia.ArrayExtension;
using static TalriTia.NestedArrayExtension;
using static TalriTia.DoubleExtension;

using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Solvers;
using TalriTia.Maths.Functions;

using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    public class MCExoticBond : MCBond
    {
        // call
        bool isCallable;
        /// <summary>
        /// isCalled is per-path state, set by AnalyzeCall and cleared by Reset. cfRebate holds this
        /// path's signed rebate per call date, zero where no call happened, and callRedeemed sums
        /// the discounted rebates over paths.
        /// </summary>
        bool isCalled;
        double callerSign;
        double[] callMonitorT;
        double[] callRedemptionT;
        double[] callRebate;
        double[] callRedeemed;
        double[] cfRebate;
        int nCalls;
        const double timeEpsilon = 1.0e-8;

        // LSMC
        int nFunctions;
        int nLSMC;
        RegressionFunction[] regressionFunctions;
        LeastSquaresSolver regression;
        /// <summary>
        /// One coefficient row per call date, filled by Regress from the last call backwards and
        /// read by AnalyzeCall on pricing paths.
        /// </summary>
        double[][] LSMCCoefficients;

        /// <summary>
        /// exoticLeg sums numeraire-discounted coupons over paths and holds means after Average;
        /// exoticCouponLeg holds the current path's undiscounted coupons after TARN and call cuts.
        /// </summary>
        protected double[] exoticLeg;
        protected double[] exoticCouponLeg;

        bool isRegressed;
        bool includeRedemptionPayment;
        bool convertLegRedemption;
        double legRedemptionPayment;
        const double eps = 1.0e-8;
        MCFXConverter legRedemptionConverter;

        // TARN 
        bool isTARN;
        double tarnLevel;
        double currentSum;
        double tarnCancelTime;
        bool[] monitorTARN;
        const double epsTARN = 1.0e-8;
        double tarnSign;
        /// <summary>
        /// An empty monitoring array leaves the bond non-callable and skips the LSMC setup. The
        /// regression basis is sized by the model's factor count, and boundaries are only allocated
        /// when SetOutputBoundaries(true) has already been called.
        /// </summary>
        public void SetCall(double[] callMonitorT_, double[] callRedemptionT_,
            double[] callRebate_, double callerSign_, Model model, MCEngine method)
        {
            callMonitorT = callMonitorT_;
            nCalls = callMonitorT.Length;
            if (nCalls > 0)
            {
                isCallable = true;
                callerSign = callerSign_;
                callRedemptionT = callRedemptionT_;
                callRebate = callRebate_;

                callRedeemed = new double[nCalls];
                nLSMC = method.LSMCSimulations;

                int dim = model.NumberFactors();
                method.SetLSMC(dim, out regression, out regressionFunctions);
                nFunctions = regressionFunctions.Length;
                LSMCCoefficients = new double[nCalls][].SetSize(nFunctions);

                if (outputBoundaries)
                {
                    boundaries = new MCBoundary[nCalls];
                }
            }
            else
            {
                isCallable = false;
            }

        }

        /// <summary>
        /// Does nothing until Regress has run, so cash flows computed inside Regress are never cut
        /// by a call. It walks the call dates in order and calls the path at the first date where
        /// the discounted rebate beats callerSign times the regressed continuation value.
        /// callCancelTime then becomes that monitoring time, the rebate is stored, and every coupon
        /// fixing after it is zeroed; isCalled then skips the later dates.
        /// </summary>
        private void AnalyzeCall(Model model)
        {
            if (isRegressed)
            {
                callCancelTime = maturity;
                cfRebate = new double[nCalls].Set(0.0);

                for (int k = 0; k < nCalls; k++)
                {
                    if (!isCalled)
                    {
                        double tm = callMonitorT[k];
                        double tr = callRedemptionT[k];

                        double value = 0.0;
                        double[] eVariables = model.ExplanatoryVariables(tm);
                        for (int j = 0; j < nFunctions; j++)
                        {
                            value += LSMCCoefficients[k][j] * regressionFunctions[j].Value(eVariables);
                        } // j

                        double df = dfRebate[k] * model.ReducedBankAccount(tm) / model.ReducedBankAccount(tr);
                        // expectedValue is zero, so the exercise value is the rebate discounted
                        // from redemption to monitoring by dfRebate and the reduced bank account
                        // ratio.
                        double expectedValue = 0.0;
                        double exerciseValue = df * (expectedValue + callRebate[k]);

                        if (exerciseValue > callerSign * value)
                        {
                            isCalled = true;
                            callCancelTime = tm;
                            cfRebate[k] = callerSign * exerciseValue;
                            for (int i = 0; i < nCashFlowsLeg; i++)
                            {
                                if (tFixLeg[i] > tm + timeEpsilon)
                                {
                                    exoticCouponLeg[i] = 0.0;
                                }
                            } // i
                        } //if
                    } // if !call
                } // k
            } // if regressed
        }

        /// <summary>
        /// Needs SetCall first and draws nLSMC paths from rng. withinBarrier stores the reduced
        /// bank account at each monitoring time over the curve discount factor there; the ratio of
        /// consecutive entries carries a value from one call date back to the previous one.
        /// </summary>
        public void Regress(Model model, RandomSequence rng, ZeroCurve discCurve)
        {
            PayDateToCall(discCurve);
            double[][] withinBarrier = new double[nCalls][].SetSize(nLSMC);

            double[][] cashFlowAtCall = new double[nCalls][].SetSize(nLSMC);
            double[][][] eVariables = model.SetExplanatoryVariables(nCalls, nLSMC);

            double[] discCallRedemption = new double[nCalls];
            for (int j = 0; j < nCalls; j++)
            {
                discCallRedemption[j] = discCurve.P(callMonitorT[j]);
            } // j

            for (int mcPath = 0; mcPath < nLSMC; mcPath++)
            {
                double[] shocks;
                rng.NextSequenceReal(out shocks);

                model.BuildMonteCarloPath(shocks);
                for (int k = 0; k < nCalls; k++)
                {
                    double tm = callMonitorT[k];
                    model.ExplanatoryVariables(k, mcPath, tm, eVariables);

                    withinBarrier[k][mcPath] = model.ReducedBankAccount(tm) / discCallRedemption[k];
                }

                // isRegressed is still false here, so TARN cuts apply to these coupons but call
                // cuts do not.
                CalculateCashFlows(model);
                DiscountToCall(model, mcPath, ref cashFlowAtCall);
            } // mcPath

            double[][] eVariablesToR = new double[nLSMC][];
            double[] cashFlowToR = new double[nLSMC];
            // Backward induction: cashFlowAtCall[k] starts with only the coupons in call k's
            // window. Before it is regressed it has already received the continuation from step
            // k+1, so the fit at k estimates everything after call k under the exercise rule
            // already fitted for later dates.
            for (int k = nCalls - 1; k >= 0; k--)
            {
                // set regressors
                cashFlowToR = cashFlowAtCall[k];
                eVariablesToR = eVariables[k];
                double[] coefficients = new double[nFunctions];

                // perform Regression
                regression.Regress(out coefficients, eVariablesToR, cashFlowToR, regressionFunctions);

                MCBoundary boundary = new MCBoundary();
                if (outputBoundaries)
                {
                    int nEVariables = model.NumberFactors();
                    boundary.Index = k;
                    boundary.MonitoringTime = callMonitorT[k];
                    boundary.ExplanatoryVariable = new double[nLSMC][].SetSize(nEVariables);
                    boundary.CashFlows = new double[nLSMC];
                    boundary.RegressedValue = new double[nLSMC];
                    boundary.ExerciseValue = new double[nLSMC];

                    boundary.ExplanatoryVariable = eVariablesToR;
                    for (int mcPath = 0; mcPath < nLSMC; mcPath++)
                    {
                        boundary.CashFlows[mcPath] = callerSign * cashFlowToR[mcPath];
                    }
                    boundary.LSMCCoefficients = coefficients.Copy();
                }

                if (k > 0)
                {
                    double currentT = callMonitorT[k];
                    double redemptionT = callRedemptionT[k];

                    for (int mcPath = 0; mcPath < nLSMC; mcPath++)
                    {
                        double inBarrier = withinBarrier[k - 1][mcPath] / withinBarrier[k][mcPath];

                        // calculate barrier
                        double[] explanatoryVariables = eVariables[k][mcPath];
                        double value = 0.0;
                        for (int i = 0; i < nFunctions; i++)
                        {
                            value += coefficients[i] * regressionFunctions[i].Value(explanatoryVariables);
                        }
                        double Df = dfRebate[k] * model.ReducedBankAccount(currentT) / model.ReducedBankAccount(redemptionT);
                        double expectedValue = 0.0;
                        double exerciseValue = Df * (expectedValue + callRebate[k]);

                        // Where calling beats the regressed continuation, the earlier date
                        // receives the signed rebate; otherwise it receives the realized path
                        // value from date k, not the regression estimate.
                        if (exerciseValue > callerSign * value)
                        {
                            cashFlowAtCall[k - 1][mcPath] += callerSign * exerciseValue * inBarrier;

                        }
                        else
                        {
                            cashFlowAtCall[k - 1][mcPath] += cashFlowAtCall[k][mcPath] * inBarrier;
                        }

                        if (outputBoundaries)
                        {
                            boundary.RegressedValue[mcPath] = callerSign * value;
                            boundary.ExerciseValue[mcPath] = exerciseValue;
                        }
                    } // mcPath

                } // if

                // The first call has no earlier date to update, so only its regressed values are
                // stored for output.
                if (k == 0)
                {
                    if (outputBoundaries)
                    {
                        for (int mcPath = 0; mcPath < nLSMC; mcPath++)
                        {
                            // calculate barrier
                            double[] explanatoryVariables = eVariables[k][mcPath];
                            double value = 0.0;
                            for (int i = 0; i < nFunctions; i++)
                            {
                                value += coefficients[i] * regressionFunctions[i].Value(explanatoryVariables);
                            }

                            boundary.RegressedValue[mcPath] = callerSign * value;
                        } // mcPath
                    }
                }

                LSMCCoefficients[k] = coefficients;
                if (outputBoundaries)
                {
                    boundaries[k] = boundary;
                }
            } // k
            isRegressed = true;
        }

        /// <summary>
        /// For each call date, sums this path's exotic coupons in that call's window, each scaled
        /// by the curve factor from pay to call and divided by the reduced bank account growth from
        /// monitoring to pay, and overwrites the path's entry.
        /// </summary>
        private void DiscountToCall(Model model, int mcPath, ref double[][] cashFlowAtCall)
        {
            for (int k = 0; k < nCalls; k++)
            {
                double callDate = 0.0;
                double monitoringNumeraire = model.ReducedBankAccount(callMonitorT[k]);
                for (int i = 0; i < legPayToCall[k].Length; i++)
                {
                    int ileg = legPayToCall[k][i];

                    // discount cash-flow
                    double numeraire = model.ReducedBankAccount(tPayLeg[ileg]) / monitoringNumeraire;
                    double cash = exoticCouponLeg[ileg] * legDfToCall[k][i];
                    callDate += cash / numeraire;
                } // i

                // exercise value
                cashFlowAtCall[k][mcPath] = callDate;
            } // k
        }

        int[][] legPayToCall;
        double[][] legDfToCall;
        bool outputBoundaries;
        MCBoundary[] boundaries;
        double[] dfRebate;

        /// <summary>
        /// Gives each coupon to the call whose window holds its fixing: after that call's
        /// monitoring time and no later than the next one, within timeEpsilon, with the last window
        /// running to 1e20. Example, calls at 1.0 and 2.0 with fixings 1.0, 1.5, 2.0 and 2.5: call
        /// 0 takes 1.5 and 2.0, call 1 takes 2.5, and 1.0 falls in no window.
        /// </summary>
        private void PayDateToCall(ZeroCurve discCurve)
        {
            legPayToCall = new int[nCalls][];
            legDfToCall = new double[nCalls][];

            for (int i = 0; i < nCalls; i++)
            {
                // dates
                double callMonitor = callMonitorT[i];
                // Coupons are discounted to the monitoring date itself, while dfRebate below uses
                // the actual redemption date.
                double callRedemption = callMonitor;
                double nextCall = i <= nCalls - 2 ? callMonitorT[i + 1] : 1e20;

                // augment
                var logicalVector = new List<int>();
                var allDf = new List<double>();

                // base for discounting
                double numeraireToCall = discCurve.P(callRedemption);
                for (int k = 0; k < nCashFlowsLeg; k++)
                {
                    double fix = tFixLeg[k];
                    double pay = tPayLeg[k];

                    if (fix > callMonitor + timeEpsilon && fix < nextCall + timeEpsilon)
                    {
                        logicalVector.Add(k);
                        allDf.Add(discCurve.P(pay) / numeraireToCall);
                    }
                }
                legPayToCall[i] = logicalVector.ToArray();
                legDfToCall[i] = allDf.ToArray();
            } // i

            // df to call
            dfRebate = new double[nCalls];
            for (int i = 0; i < nCalls; i++)
            {
                dfRebate[i] = discCurve.P(callRedemptionT[i]) / discCurve.P(callMonitorT[i]);
            } // i
        }


        public void SetOutputBoundaries(bool outputOrNot)
        {
            outputBoundaries = outputOrNot;
        }

        public MCBoundary[] Boundaries()
        {
            return boundaries;
        }


        /// <summary>
        /// The exotic arrays are sized from the base leg's cash-flow count; TARN and call stay off
        /// until SetTARN or SetCall turn them on.
        /// </summary>
        public MCExoticBond(MCLeg leg_)
            : base(leg_)
        {
            exoticLeg = new double[nCashFlowsLeg];
            exoticCouponLeg = new double[nCashFlowsLeg];
            isTARN = false;
            isCallable = false;
            isCalled = false;
            isRegressed = false;
        }

        /// <summary>
        /// A redemption principal in a currency other than the bond's gets an FX converter built
        /// from the leg's effective cash flows, applied per pay-date index in DiscountAccumulate.
        /// </summary>
        public void SetRedemptionPayments(ExoticBond bond, CashFlow[] legEffCashFlows, Date valDate, Model model)
        {
            includeRedemptionPayment = bond.IncludeRedemptionPrincipal;

            if (includeRedemptionPayment)
            {
                PrincipalPayment legR = bond.RedemptionPrincipalLeg;
                convertLegRedemption = legR.Currency != bond.Currency;

                legRedemptionPayment = legR.Amount;
                if (convertLegRedemption)
                {
                    legRedemptionConverter = new MCFXConverter(model, bond.LegRedemptionFXConverter(), legEffCashFlows, valDate);
                }
            }

        }

        /// <summary>
        /// The order matters: coupons are copied from the base results first, TARN then zeroes
        /// those after a knock-out, and the call analysis runs last on what remains.
        /// </summary>
        public override void CalculateCashFlows(Model model)
        {
            base.CalculateCashFlows(model);
            CalculateExoticCashFlows(model);
            if (isTARN)
            {
                AnalyzeTARN();
            }
            if (isCallable)
            {
                AnalyzeCall(model);
            }

        }

        /// <summary>
        /// Must follow CalculateCashFlows on the same path; it divides each flow by the model
        /// numeraire at its pay time, adds it to the sums, and ends by clearing the call state.
        /// </summary>
        public override void DiscountAccumulate(Model model)
        {
            for (int i = 0; i < nCashFlowsLeg; i++)
            {
                double numeraire = model.Numeraire(tPayLeg[i]);
                underlyingLeg[i] += underlyingCouponLeg[i] / numeraire;
                exoticLeg[i] += exoticCouponLeg[i] / numeraire;
            } // i

            if (isCallable)
            {
                for (int k = 0; k < nCalls; k++)
                {
                    callRedeemed[k] += cfRebate[k] / model.Numeraire(callRedemptionT[k]);
                } // k
            }

            // add redemption
            double mat = EffectiveMaturity();

            // A principal is added only when the path ends early through a call or TARN knock-out.
            // The pay time just below index iup is used if it equals the effective maturity within
            // eps, otherwise the one at iup; the amount carries leg.Sign().Back(), is FX-converted
            // when needed and goes into exoticLeg at that index.
            if (mat < maturity - eps && includeRedemptionPayment)
            {
                // find the nearest pay date
                int iup = tPayLeg.UpperBound(mat, eps);
                double exDate = tPayLeg[iup - 1];
                if (exDate.EqualTo(mat, eps))
                {
                    iup--;
                }
                else
                {
                    exDate = tPayLeg[iup];
                }

                // discount
                double numeraireEx = model.Numeraire(exDate);
                double discountedLegRedemption = leg.Sign().Back() * legRedemptionPayment / numeraireEx;

                if (convertLegRedemption)
                {
                    discountedLegRedemption *= legRedemptionConverter.Conversion(iup);
                }

                exoticLeg[iup] += discountedLegRedemption;
            }
            Reset();
        }

        /// <summary>
        /// The default copies the underlying coupons unchanged; overrides set the exotic coupons
        /// for the path.
        /// </summary>
        protected virtual void CalculateExoticCashFlows(Model model)
        {
            exoticCouponLeg = underlyingCouponLeg.Copy();
        }

        /// <summary>
        /// Runs at the end of DiscountAccumulate; an override has to call base.Reset() or isCalled
        /// stays set on the next path.
        /// </summary>
        protected virtual void Reset()
        {
            isCalled = false;
        }

        public override void Average(int nMC)
        {
            base.Average(nMC);

            double nn = (double)nMC;
            for (int j = 0; j < nCashFlowsLeg; j++)
            {
                exoticLeg[j] /= nn;
            } // j

            if (isCallable)
            {
                for (int k = 0; k < nCalls; k++)
                {
                    callRedeemed[k] /= nn;
                } // k
            }
        }

        /// <summary>
        /// Call after Average: each mean discounted coupon is scaled by the model's initial scaling
        /// on the curve's zero curve at its pay time.
        /// </summary>
        public void ExoticLegPV(out double[] eleg, YieldCurve discCurve)
        {
            eleg = new double[nCashFlowsLeg];
            var zeroCurve = discCurve.ZeroCurve();
            for (int i = 0; i < nCashFlowsLeg; i++)
            {
                eleg[i] = exoticLeg[i] * model.InitialScaling(zeroCurve, tPayLeg[i]);
            } // i
        }

        /// <summary>
        /// Starts at 1e20; AnalyzeCall sets it to maturity once regression has run and lowers it to
        /// the monitoring time on called paths.
        /// </summary>
        double callCancelTime = 1e20;

        public override double EffectiveMaturity()
        {
            double mat = maturity;
            if (isTARN)
            {
                mat = Min(mat, tarnCancelTime);
            }
            if (isCallable)
            {
                mat = Min(mat, callCancelTime);
            }
            return mat;
        }

        public bool IsCallable()
        {
            return isCallable;
        }

        /// <summary>
        /// Flags leg cash flows whose fixing date matches an included TARN determination date after
        /// pricingDate, and throws for a determination date that is not a fixing date. The limit is
        /// per 100 of denomination: a limit of 5 on 1,000,000 gives tarnLevel 50,000. currentSum
        /// starts from the bond's already-paid coupon sum.
        /// </summary>
        public void SetTARN(ExoticBond eBond, CashFlow[] legCashFlows, Date pricingDate)
        {
            var tarn = eBond.TargetRedemption;

            // get indexes that need to be monitored for TARN
            monitorTARN = new bool[nCashFlowsLeg].Set(false);
            TARNMonitoring[] tarnSchedule = tarn.TARNSchedule;
            int m = tarnSchedule.Length;
            Date[] fixingDates = legCashFlows.Select(x => x.Fixing).ToArray();

            int nTARN = 0;
            for (int i = 0; i < m; i++)
            {
                var tarnInstance = tarnSchedule[i];
                if (tarnInstance.Include && tarnInstance.Determination > pricingDate)
                {
                    int ii;
                    if (fixingDates.Contains(tarnSchedule[i].Determination, out ii))
                    {
                        monitorTARN[ii] = true;
                        nTARN++;
                    }
                    else
                    {
                        throw new Exception("Invalid TARN input date: not a fixing date");
                    }
                }
            }

            if (nTARN > 0)
            {
                isTARN = true;
                tarnSign = eBond.Leg().Sign();
                tarnLevel = tarn.TARNLimit * leg.Denomination() / 100.0;
                currentSum = eBond.TARNSum();
            }
            else
            {
                isTARN = false;
            }

        }

        /// <summary>
        /// Adds coupons fixing after time zero, in order, to the past sum and stops at the first
        /// one that fails tarnSurvives. Its pay time becomes tarnCancelTime, and later coupons are
        /// zeroed while that coupon is kept. Example, level 5 and past sum 3 with coupons 1 and
        /// 1.5: the sums are 4 and then 5.5, so a monitored second coupon that is not the last
        /// knocks out. If no coupon fails, tarnCancelTime is left at 1e20.
        /// </summary>
        private void AnalyzeTARN()
        {
            // currentSum -- past paid coupon
            // exoticCouponLeg -- coupon rates

            double sum = currentSum;
            for (int i = 0; i < nCashFlowsLeg; i++)
            {
                if (tFixLeg[i] > timeEpsilon)
                {
                    sum += exoticCouponLeg[i];
                    tarnCancelTime = 1e20;
                    bool survives = tarnSurvives(sum, i);
                    if (!survives)
                    {
                        tarnCancelTime = tPayLeg[i];
                        for (int j = i + 1; j < nCashFlowsLeg; j++)
                        {
                            exoticCouponLeg[j] = 0.0;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The last coupon and unmonitored coupons never knock out; a monitored one does when
        /// tarnSign times the sum reaches tarnLevel within epsTARN.
        /// </summary>
        private bool tarnSurvives(double sum, int i)
        {
            if (i == nCashFlowsLeg - 1) // last coupon always survives
            {
                return true;
            }

            double valueTARN = tarnSign * sum; // tarnLevel in model units
            if (monitorTARN[i] && valueTARN > tarnLevel - epsTARN)
            {
                return false;
            }

            return true;
        }

    }
}
