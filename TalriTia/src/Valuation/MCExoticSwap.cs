using System;
using System.Collections.Generic;
using System.Linq;

using static System.Math;

using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Solvers;
using TalriTia.Maths.Functions;

using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Two-leg swap priced by Monte Carlo with exotic coupons, optional Bermudan call exercised by
    /// least-squares regression, optional target redemption (TARN) on leg 1 and optional
    /// redemption principals paid on both legs at early termination. Each leg's flows carry their
    /// own sign, so summing the legs nets receiver against payer.
    /// </summary>
    public class MCExoticSwap
    {
        // legs
        protected MCLeg leg1;
        protected MCLeg leg2;
        protected double[] underlyingLeg1;
        protected double[] underlyingLeg2;
        protected double[] underlyingCouponLeg1;
        protected double[] underlyingCouponLeg2;
        protected double[] exoticLeg1;
        protected double[] exoticLeg2;
        protected double[] exoticCouponLeg1;
        protected double[] exoticCouponLeg2;
        protected double[] tFixLeg1;
        protected double[] tFixLeg2;
        protected double[] tPayLeg1;
        protected double[] tPayLeg2;
        protected int nCashFlowsLeg1;
        protected int nCashFlowsLeg2;

        protected double maturity;
        protected Model model;

        // call
        bool isCallable;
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
        double[][] LSMCCoefficients;

        bool isRegressed;
        bool includeRedemptionPayment;
        bool convertLeg1Redemption;
        bool convertLeg2Redemption;
        double leg1RedemptionPayment;
        double leg2RedemptionPayment;
        const double eps = 1.0e-8;
        MCFXConverter leg1RedemptionConverter;
        MCFXConverter leg2RedemptionConverter;

        // TARN
        bool isTARN;
        double tarnLevel;
        double currentSum;
        double tarnCancelTime;
        bool[] monitorTARN;
        const double epsTARN = 1.0e-8;
        double tarnSign;

        /// <summary>
        /// The exotic arrays start empty, and the swap starts with no call and no TARN until
        /// SetCall or SetTARN enable them. The maturity is the last pay time of either leg, so
        /// each leg must have at least one cash flow.
        /// </summary>
        public MCExoticSwap(MCLeg leg1_, MCLeg leg2_)
        {
            leg1 = leg1_;
            tPayLeg1 = leg1.TPay();
            tFixLeg1 = leg1.TFix();
            nCashFlowsLeg1 = tPayLeg1.Length;
            underlyingLeg1 = new double[nCashFlowsLeg1];
            underlyingCouponLeg1 = new double[nCashFlowsLeg1];
            exoticLeg1 = new double[nCashFlowsLeg1];
            exoticCouponLeg1 = new double[nCashFlowsLeg1];

            leg2 = leg2_;
            tPayLeg2 = leg2.TPay();
            tFixLeg2 = leg2.TFix();
            nCashFlowsLeg2 = tPayLeg2.Length;
            underlyingLeg2 = new double[nCashFlowsLeg2];
            underlyingCouponLeg2 = new double[nCashFlowsLeg2];
            exoticLeg2 = new double[nCashFlowsLeg2];
            exoticCouponLeg2 = new double[nCashFlowsLeg2];

            maturity = Max(tPayLeg1.Back(), tPayLeg2.Back());

            isTARN = false;
            isCallable = false;
            isCalled = false;
            isRegressed = false;
        }

        /// <summary>
        /// An empty callMonitorT_ leaves the swap non-callable, and nothing else is set.
        /// callRedemptionT_ and callRebate_ must have one entry per monitoring time. The
        /// coefficient table is nCalls by nFunctions.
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
        /// Runs only after Regress. On each path the first monitoring date whose exercise value
        /// beats the regressed continuation calls the swap, and the coupons of both legs fixing
        /// after it are cancelled. isCalled stops later dates from calling again until Reset
        /// clears it.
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
                        double expectedValue = 0.0;
                        double exerciseValue = df * (expectedValue + callRebate[k]);

                        if (exerciseValue > callerSign * value)
                        {
                            isCalled = true;
                            callCancelTime = tm;
                            cfRebate[k] = callerSign * exerciseValue;
                            // A coupon fixing at tm itself is still paid, on either leg.
                            for (int i = 0; i < nCashFlowsLeg1; i++)
                            {
                                if (tFixLeg1[i] > tm + timeEpsilon)
                                {
                                    exoticCouponLeg1[i] = 0.0;
                                }
                            } // i
                            for (int i = 0; i < nCashFlowsLeg2; i++)
                            {
                                if (tFixLeg2[i] > tm + timeEpsilon)
                                {
                                    exoticCouponLeg2[i] = 0.0;
                                }
                            } // i
                        } //if
                    } // if !call
                } // k
            } // if regressed
        }

        /// <summary>
        /// Must run before the pricing paths, because AnalyzeCall is skipped until isRegressed is
        /// set. The value regressed at each call is the net of both legs' coupons fixing after it.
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

                CalculateCashFlows(model);
                DiscountToCall(model, mcPath, ref cashFlowAtCall);
                // Clears the path state (a barrier's, in a subclass) before the next path.
                Reset();
            } // mcPath

            double[][] eVariablesToR = new double[nLSMC][];
            double[] cashFlowToR = new double[nLSMC];
            // Backward induction from the last call, so cashFlowAtCall[k] already contains the
            // optimal value of all later calls when it is regressed.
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
                    boundary.Index = k;
                    boundary.MonitoringTime = callMonitorT[k];
                    boundary.ExplanatoryVariable = eVariablesToR;
                    boundary.CashFlows = new double[nLSMC];
                    boundary.RegressedValue = new double[nLSMC];
                    boundary.ExerciseValue = new double[nLSMC];
                    for (int mcPath = 0; mcPath < nLSMC; mcPath++)
                    {
                        boundary.CashFlows[mcPath] = callerSign * cashFlowToR[mcPath];
                    }
                    boundary.LSMCCoefficients = coefficients.Copy();
                }

                // Call 0 has no earlier date to roll into. Its boundary keeps only regressed
                // values, and ExerciseValue stays zero.
                if (k > 0)
                {
                    double currentT = callMonitorT[k];
                    double redemptionT = callRedemptionT[k];

                    for (int mcPath = 0; mcPath < nLSMC; mcPath++)
                    {
                        double inBarrier = withinBarrier[k - 1][mcPath] / withinBarrier[k][mcPath];

                        double[] explanatoryVariables = eVariables[k][mcPath];
                        double value = 0.0;
                        for (int i = 0; i < nFunctions; i++)
                        {
                            value += coefficients[i] * regressionFunctions[i].Value(explanatoryVariables);
                        }
                        double Df = dfRebate[k] * model.ReducedBankAccount(currentT) / model.ReducedBankAccount(redemptionT);
                        double expectedValue = 0.0;
                        double exerciseValue = Df * (expectedValue + callRebate[k]);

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

                if (k == 0 && outputBoundaries)
                {
                    for (int mcPath = 0; mcPath < nLSMC; mcPath++)
                    {
                        double[] explanatoryVariables = eVariables[k][mcPath];
                        double value = 0.0;
                        for (int i = 0; i < nFunctions; i++)
                        {
                            value += coefficients[i] * regressionFunctions[i].Value(explanatoryVariables);
                        }

                        boundary.RegressedValue[mcPath] = callerSign * value;
                    } // mcPath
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
        /// Overwrites this path's entry for every call with the coupons of both legs in that
        /// call's window, valued at the call date with the curve discount divided by the path
        /// numeraire ratio.
        /// </summary>
        private void DiscountToCall(Model model, int mcPath, ref double[][] cashFlowAtCall)
        {
            for (int k = 0; k < nCalls; k++)
            {
                double callDate = 0.0;
                double monitoringNumeraire = model.ReducedBankAccount(callMonitorT[k]);
                for (int i = 0; i < leg1PayToCall[k].Length; i++)
                {
                    int ileg = leg1PayToCall[k][i];
                    double numeraire = model.ReducedBankAccount(tPayLeg1[ileg]) / monitoringNumeraire;
                    callDate += exoticCouponLeg1[ileg] * leg1DfToCall[k][i] / numeraire;
                } // i
                for (int i = 0; i < leg2PayToCall[k].Length; i++)
                {
                    int ileg = leg2PayToCall[k][i];
                    double numeraire = model.ReducedBankAccount(tPayLeg2[ileg]) / monitoringNumeraire;
                    callDate += exoticCouponLeg2[ileg] * leg2DfToCall[k][i] / numeraire;
                } // i

                cashFlowAtCall[k][mcPath] = callDate;
            } // k
        }

        int[][] leg1PayToCall;
        int[][] leg2PayToCall;
        double[][] leg1DfToCall;
        double[][] leg2DfToCall;
        bool outputBoundaries;
        MCBoundary[] boundaries;
        double[] dfRebate;

        /// <summary>
        /// Assigns each coupon of each leg to the call window (callMonitorT[i], callMonitorT[i+1]]
        /// by fixing time, with its curve discount from pay date to the monitoring date.
        /// </summary>
        private void PayDateToCall(ZeroCurve discCurve)
        {
            leg1PayToCall = new int[nCalls][];
            leg1DfToCall = new double[nCalls][];
            leg2PayToCall = new int[nCalls][];
            leg2DfToCall = new double[nCalls][];

            for (int i = 0; i < nCalls; i++)
            {
                double callMonitor = callMonitorT[i];
                // The last call collects every later fixing.
                double nextCall = i <= nCalls - 2 ? callMonitorT[i + 1] : 1e20;
                double numeraireToCall = discCurve.P(callMonitor);

                WindowCashFlows(tFixLeg1, tPayLeg1, callMonitor, nextCall, numeraireToCall, discCurve,
                    out leg1PayToCall[i], out leg1DfToCall[i]);
                WindowCashFlows(tFixLeg2, tPayLeg2, callMonitor, nextCall, numeraireToCall, discCurve,
                    out leg2PayToCall[i], out leg2DfToCall[i]);
            } // i

            // df to call
            dfRebate = new double[nCalls];
            for (int i = 0; i < nCalls; i++)
            {
                dfRebate[i] = discCurve.P(callRedemptionT[i]) / discCurve.P(callMonitorT[i]);
            } // i
        }

        private static void WindowCashFlows(double[] tFix, double[] tPay, double callMonitor, double nextCall,
            double numeraireToCall, ZeroCurve discCurve, out int[] payToCall, out double[] dfToCall)
        {
            var logicalVector = new List<int>();
            var allDf = new List<double>();
            for (int k = 0; k < tFix.Length; k++)
            {
                double fix = tFix[k];
                if (fix > callMonitor + timeEpsilon && fix < nextCall + timeEpsilon)
                {
                    logicalVector.Add(k);
                    allDf.Add(discCurve.P(tPay[k]) / numeraireToCall);
                }
            }
            payToCall = logicalVector.ToArray();
            dfToCall = allDf.ToArray();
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
        /// Each leg's redemption principal gets an FX converter only when its currency differs
        /// from the swap currency.
        /// </summary>
        public void SetRedemptionPayments(ExoticSwap swap, CashFlow[] leg1EffCashFlows, CashFlow[] leg2EffCashFlows,
            Date valDate, Model model)
        {
            includeRedemptionPayment = swap.IncludeRedemptionPrincipal;

            if (includeRedemptionPayment)
            {
                PrincipalPayment leg1R = swap.RedemptionPrincipalLeg1;
                convertLeg1Redemption = leg1R.Currency != swap.Currency;
                leg1RedemptionPayment = leg1R.Amount;
                if (convertLeg1Redemption)
                {
                    leg1RedemptionConverter = new MCFXConverter(model, swap.Leg1RedemptionFXConverter(), leg1EffCashFlows, valDate);
                }

                PrincipalPayment leg2R = swap.RedemptionPrincipalLeg2;
                convertLeg2Redemption = leg2R.Currency != swap.Currency;
                leg2RedemptionPayment = leg2R.Amount;
                if (convertLeg2Redemption)
                {
                    leg2RedemptionConverter = new MCFXConverter(model, swap.Leg2RedemptionFXConverter(), leg2EffCashFlows, valDate);
                }
            }
        }

        /// <summary>
        /// Order matters. TARN cancellation comes before the call, so the coupons discounted to
        /// call dates during Regress are already TARN-truncated.
        /// </summary>
        public virtual void CalculateCashFlows(Model m)
        {
            // The stored model is the one the PV methods scale with, so this must run first.
            leg1.CalculateCashFlows(m, out underlyingCouponLeg1);
            leg2.CalculateCashFlows(m, out underlyingCouponLeg2);
            model = m;

            CalculateExoticCashFlows(m);
            if (isTARN)
            {
                AnalyzeTARN();
            }
            if (isCallable)
            {
                AnalyzeCall(m);
            }
        }

        /// <summary>
        /// Adds this path's numeraire-deflated flows of both legs to running sums. Reset at the
        /// end clears the path state for the next path.
        /// </summary>
        public virtual void DiscountAccumulate(Model model)
        {
            for (int i = 0; i < nCashFlowsLeg1; i++)
            {
                double numeraire = model.Numeraire(tPayLeg1[i]);
                underlyingLeg1[i] += underlyingCouponLeg1[i] / numeraire;
                exoticLeg1[i] += exoticCouponLeg1[i] / numeraire;
            } // i
            for (int i = 0; i < nCashFlowsLeg2; i++)
            {
                double numeraire = model.Numeraire(tPayLeg2[i]);
                underlyingLeg2[i] += underlyingCouponLeg2[i] / numeraire;
                exoticLeg2[i] += exoticCouponLeg2[i] / numeraire;
            } // i

            if (isCallable)
            {
                for (int k = 0; k < nCalls; k++)
                {
                    callRedeemed[k] += cfRebate[k] / model.Numeraire(callRedemptionT[k]);
                } // k
            }

            // Redemption is added here only for termination before maturity.
            double mat = EffectiveMaturity();
            if (mat < maturity - eps && includeRedemptionPayment)
            {
                AddRedemption(model, mat, leg1, tPayLeg1, leg1RedemptionPayment, convertLeg1Redemption,
                    leg1RedemptionConverter, exoticLeg1);
                AddRedemption(model, mat, leg2, tPayLeg2, leg2RedemptionPayment, convertLeg2Redemption,
                    leg2RedemptionConverter, exoticLeg2);
            }
            Reset();
        }

        /// <summary>
        /// The principal goes to the leg's pay date equal to the effective maturity, or else to
        /// the next pay date after it, and takes the sign of the leg's last flow.
        /// </summary>
        private static void AddRedemption(Model model, double mat, MCLeg leg, double[] tPayLeg, double payment,
            bool convert, MCFXConverter converter, double[] exoticLeg)
        {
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

            double numeraireEx = model.Numeraire(exDate);
            double discountedRedemption = leg.Sign().Back() * payment / numeraireEx;

            if (convert)
            {
                discountedRedemption *= converter.Conversion(iup);
            }

            exoticLeg[iup] += discountedRedemption;
        }

        protected virtual void CalculateExoticCashFlows(Model model)
        {
            exoticCouponLeg1 = underlyingCouponLeg1.Copy();
            exoticCouponLeg2 = underlyingCouponLeg2.Copy();
        }

        protected virtual void Reset()
        {
            isCalled = false;
        }

        /// <summary>
        /// Turns the path sums into means. Call it once, after all nMC paths.
        /// </summary>
        public virtual void Average(int nMC)
        {
            double nn = (double)nMC;
            for (int j = 0; j < nCashFlowsLeg1; j++)
            {
                underlyingLeg1[j] /= nn;
                exoticLeg1[j] /= nn;
            } // j
            for (int j = 0; j < nCashFlowsLeg2; j++)
            {
                underlyingLeg2[j] /= nn;
                exoticLeg2[j] /= nn;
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
        /// Converts averaged numeraire-deflated values to PVs using the model's initial scaling on
        /// the discount zero curve.
        /// </summary>
        public void UnderlyingLegPV(out double[] uleg1, out double[] uleg2, YieldCurve discCurve)
        {
            ZeroCurve zeroCurve = discCurve.ZeroCurve();
            uleg1 = new double[nCashFlowsLeg1];
            for (int i = 0; i < nCashFlowsLeg1; i++)
            {
                uleg1[i] = underlyingLeg1[i] * model.InitialScaling(zeroCurve, tPayLeg1[i]);
            } // i
            uleg2 = new double[nCashFlowsLeg2];
            for (int i = 0; i < nCashFlowsLeg2; i++)
            {
                uleg2[i] = underlyingLeg2[i] * model.InitialScaling(zeroCurve, tPayLeg2[i]);
            } // i
        }

        public void ExoticLegPV(out double[] eleg1, out double[] eleg2, YieldCurve discCurve)
        {
            ZeroCurve zeroCurve = discCurve.ZeroCurve();
            eleg1 = new double[nCashFlowsLeg1];
            for (int i = 0; i < nCashFlowsLeg1; i++)
            {
                eleg1[i] = exoticLeg1[i] * model.InitialScaling(zeroCurve, tPayLeg1[i]);
            } // i
            eleg2 = new double[nCashFlowsLeg2];
            for (int i = 0; i < nCashFlowsLeg2; i++)
            {
                eleg2[i] = exoticLeg2[i] * model.InitialScaling(zeroCurve, tPayLeg2[i]);
            } // i
        }

        /// <summary>
        /// Stays at 1e20 until a regressed path sets it, so before that only maturity and TARN
        /// limit the effective maturity.
        /// </summary>
        double callCancelTime = 1e20;

        public double Maturity()
        {
            return maturity;
        }

        /// <summary>
        /// Earliest of contractual maturity, TARN cancellation and call date.
        /// </summary>
        public virtual double EffectiveMaturity()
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
        /// The TARN runs on leg 1 only. Monitors only included determinations after the pricing
        /// date. Each one must equal a leg 1 fixing date, otherwise this throws. If all of them
        /// have passed, TARN stays off.
        /// </summary>
        public void SetTARN(ExoticSwap eSwap, CashFlow[] leg1CashFlows, Date pricingDate)
        {
            var tarn = eSwap.TargetRedemption;

            // get indexes that need to be monitored for TARN
            monitorTARN = new bool[nCashFlowsLeg1].Set(false);
            TARNMonitoring[] tarnSchedule = tarn.TARNSchedule;
            int m = tarnSchedule.Length;
            Date[] fixingDates = leg1CashFlows.Select(x => x.Fixing).ToArray();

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
                tarnSign = eSwap.Leg1().Sign();
                // Limit in percent of leg 1 denomination.
                tarnLevel = tarn.TARNLimit * leg1.Denomination() / 100.0;
                currentSum = eSwap.TARNSum();
            }
            else
            {
                isTARN = false;
            }
        }

        /// <summary>
        /// Leg 1 coupons with a future fixing are added to the already-paid sum. The first
        /// monitored coupon that reaches the level is still paid, every later leg 1 coupon is
        /// zeroed, and the cancel time becomes its pay time. The swap ends then, so leg 2 coupons
        /// paid after the cancel time are zeroed too.
        /// </summary>
        private void AnalyzeTARN()
        {
            double sum = currentSum;
            for (int i = 0; i < nCashFlowsLeg1; i++)
            {
                if (tFixLeg1[i] > timeEpsilon)
                {
                    sum += exoticCouponLeg1[i];
                    tarnCancelTime = 1e20;
                    bool survives = tarnSurvives(sum, i);
                    if (!survives)
                    {
                        tarnCancelTime = tPayLeg1[i];
                        for (int j = i + 1; j < nCashFlowsLeg1; j++)
                        {
                            exoticCouponLeg1[j] = 0.0;
                        }
                        for (int j = 0; j < nCashFlowsLeg2; j++)
                        {
                            if (tPayLeg2[j] > tarnCancelTime + timeEpsilon)
                            {
                                exoticCouponLeg2[j] = 0.0;
                            }
                        }
                        return;
                    }
                }
            }
        }

        private bool tarnSurvives(double sum, int i)
        {
            // The last coupon can never cause early termination, since none follow it.
            if (i == nCashFlowsLeg1 - 1)
            {
                return true;
            }

            double valueTARN = tarnSign * sum;
            if (monitorTARN[i] && valueTARN > tarnLevel - epsTARN)
            {
                return false;
            }

            return true;
        }
    }
}
