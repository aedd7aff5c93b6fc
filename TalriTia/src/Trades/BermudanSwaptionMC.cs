using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Solvers;
using TalriTia.Market;
using TalriTia.Valuation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia.Trades
{
    /// <summary>
    /// Least-squares Monte Carlo. A first set of paths fits continuation regressions backward over
    /// the exercise dates. A second set of paths then applies those regressions forward to price.
    /// </summary>
    public class BermudanSwaptionMC : BermudanSwaptionCalculator
    {
        public override void Calculate(BermudanSwaption swaption, Date pricingDate, Date settlDate)
        {

            /* Set-up domain/MC variables */

            Boolean outputBoundaries = swaption.GetOutputBoundaries();
            // Always true, so the Monte Carlo method always reports the vanilla swaption value.
            Boolean computeVanilla = true;
            double eps = 1.0e-8;
            Model model = swaption.Model();
            MCEngine method = (MCEngine)swaption.Method();
            ZeroCurve df = swaption.DiscountCurve().ZeroCurve();
            BermudanMonitoring[] schedule = swaption.BermudanSchedule;
            Date expiry = swaption.Expiry;
            ModelPayoff vanilla = model.SetSwaption(swaption, expiry, pricingDate);
            DayCounter dc = new ModelDayCounter();
            double time = dc.YearFraction(pricingDate, expiry);
            double[] timeGrid = TimeGridTools.HomogeneousGrid(time, method.TimeGrid.HomogeneousSteps);

            /* Get Bermudan monitoring and settlement dates */

            int nBermudan = schedule.Length;
            List<double> listTime = new List<double>();
            List<double> listTimeCF = new List<double>();
            List<double> listRebate = new List<double>();
            List<ModelPayoff> listPayoff = new List<ModelPayoff>();

            // Keeps only dates not monitored before the pricing date, whose redemption falls after
            // it and that are flagged Include. Index order is kept, and the backward pass treats
            // index i-1 as the previous exercise date, so the schedule must be in ascending order.
            for (int i = 0; i < nBermudan; i++)
            {
                BermudanMonitoring tmp = schedule[i];

                if (tmp.Monitoring >= pricingDate && tmp.Redemption > pricingDate && tmp.Include)
                {
                    listTime.Add(dc.YearFraction(pricingDate, tmp.Monitoring));
                    listTimeCF.Add(dc.YearFraction(pricingDate, tmp.Redemption));
                    listRebate.Add(tmp.Rebate);
                    listPayoff.Add(model.SetSwaption(swaption, tmp.Monitoring, pricingDate));
                }
            }

            double[] timeToMonitor = listTime.ToArray();
            double[] timeToCashFlow = listTimeCF.ToArray();
            double[] rebate = listRebate.ToArray();
            ModelPayoff[] modelPayoff = listPayoff.ToArray();
            int nOptions = modelPayoff.Length;

            // Set the time-grid

            timeGrid = VectorAlgebra.MergeVectors(timeGrid, timeToMonitor);
            timeGrid = VectorAlgebra.MergeVectors(timeGrid, timeToCashFlow);
            MCBoundary[] MCBoundaries = null;

            if (outputBoundaries)
                MCBoundaries = new MCBoundary[nOptions];

            timeGrid = TimeGridTools.RemoveNegative(timeGrid, eps);
            // Removes duplicates within eps so the generator and the model see each date once. The
            // sort has to come after the merges.
            timeGrid = timeGrid.RemoveDuplicates(eps);
            Array.Sort(timeGrid);
            int tmax = timeGrid.Length - 1;

            // The expiry payoff is read at time, so time must be a grid node.
            if (!timeGrid.Contains(time, out int tmat, eps))
            {
                throw new Exception("Option expiry not contained in time grid");
            }

            /* Set-up MC generator */

            RandomSequence generator = method.RandomGenerator(tmax);
            // The model gets the final merged grid so payoffs can be read at the monitoring and
            // cash-flow times.
            model.SetMonteCarloSimulation(method);
            model.SetTimeGrid(timeGrid, false);

            /* LSMC set-up */

            int nSimul = method.LSMCSimulations;
            int nFactors = model.NumberFactors();
            int nBasis;
            LeastSquaresSolver solver;
            RegressionFunction[] basis;
            method.SetLSMC(nFactors, out solver, out basis);
            nBasis = basis.Length;

            /* Backward algorithm: LSMC */

            double[][] EEs = new double[nOptions][].SetSize(nBasis);
            double lsThreshold = 0.0;
            double[] timeDF = new double[nOptions];
            double[] timeCFDF = new double[nOptions];

            /* Get Bermudan dfs */
            for (int i = 0; i < nOptions; i++)
            {
                timeDF[i] = df.P(timeToMonitor[i]);
                timeCFDF[i] = df.P(timeToCashFlow[i]);
            }

            // With no live exercise dates no regression is done, and the price reduces to the
            // plain swaption.
            if (nOptions != 0)
            {
                /* Set some local containers */
                double dfTmat = df.P(time);
                double[][] expVal = new double[nOptions][].SetSize(nSimul);
                double[][] explVal = new double[nOptions][].SetSize(nSimul);
                double[] cFlow = new double[nSimul];

                /* Loop over simulations */
                double[][][] explanatoryVariables = model.SetExplanatoryVariables(nOptions, nSimul);

                for (int s = 0; s < nSimul; s++)
                {

                    /* Build MC path */
                    generator.NextSequenceReal(out double[] randomSeq);
                    model.BuildMonteCarloPath(randomSeq);

                    for (int i = 0; i < nOptions; i++)
                    {
                        /* Running variables */
                        double monTmp = timeToMonitor[i];

                        /* Explanatory variables */
                        model.ExplanatoryVariables(i, s, monTmp, explanatoryVariables);

                        /* Values */
                        double redempFV = model.Payoff(modelPayoff[i], monTmp);
                        double reban = rebate[i];

                        double redemp = redempFV + reban;

                        double num1 = model.ReducedBankAccount(monTmp); // 1/B(t_i)
                        double den1 = model.ReducedBankAccount(timeToCashFlow[i]); // 1/B(T_j)

                        /* Exercise value = max(x^+, cont) */
                        double railingVal = redemp / den1;
                        // The redemption paid at its cash-flow date, restated at the monitoring
                        // date using the path deflators and the curve ratio P(T)/P(t).
                        railingVal *= num1 * timeCFDF[i] / timeDF[i];

                        /* Discount factor swap */
                        double disFactorSwap = num1 / timeDF[i];

                        /* Values to build LS regressions */
                        explVal[i][s] = railingVal;
                        // The path deflator at this date. The ratio of consecutive entries rolls a
                        // value from one exercise date back to the previous one.
                        expVal[i][s] = disFactorSwap;
                    }

                    /* Get payoff at expiry */
                    double discountExpiry = model.ReducedBankAccount(time) / dfTmat;
                    // The starting cash flow is the expiry payoff rescaled to the last exercise
                    // date's deflator, which needs nOptions of at least one.
                    double vanillaTmp = model.Payoff(vanilla, time);

                    /* Initialise payoff */
                    cFlow[s] = vanillaTmp / discountExpiry * expVal[nOptions - 1][s];
                }

                /* Local variable to store info on which path has terminated */
                bool[] hasPaidOff = new bool[nSimul].Set(false);

                /* Loop over the option's exercise dates */
                for (int i = nOptions - 1; i >= 0; i--)
                {
                    /* Lists for running values */
                    List<double[]> explVariables = new List<double[]>();
                    List<double> cashFlowList = new List<double>();
                    double[] coefficients;
                    MCBoundary boundary;

                    /* Filter only paths whose rail is in the money */
                    for (int s = 0; s < nSimul; s++)
                    {
                        // Only in-the-money paths enter the regression, and only they may
                        // exercise below.
                        if (explVal[i][s] > lsThreshold)
                        {
                            explVariables.Add(explanatoryVariables[i][s]);
                            cashFlowList.Add(cFlow[s]);
                            hasPaidOff[s] = true;
                        }
                    }

                    /* Perform the LS regression if explanatory variables have been found*/
                    int nregVars = explVariables.Count;

                    coefficients = new double[nBasis];

                    if (nregVars != 0)
                    {
                        // Regresses the rolled cash flows of the selected paths on the basis
                        // functions.
                        solver.Regress(out coefficients, explVariables.ToArray(), cashFlowList.ToArray(), basis);
                    }
                    else
                    {
                        /* Resulting coefficients is 0 as we assume that there are no more
                            paths in the money and thus no additional call. For simplicity it
                            is also assumed that no further exercises will happen. This is
                            subject to change because in some cases no path will invoke the
                            last possible call and resulting coefficients will be 0, while
                            at the same time some paths will remain with redemption flow  */
                        coefficients[nBasis - 1] = 100000.0;
                    }

                    /* Store exercise boundary */
                    boundary = new MCBoundary();

                    if (outputBoundaries)
                    {
                        nFactors = model.NumberFactors();

                        boundary.Index = i;
                        boundary.MonitoringTime = timeToMonitor[i];
                        boundary.RegressedValue = new double[nSimul];
                        boundary.ExerciseValue = new double[nSimul];
                        boundary.ExplanatoryVariable = explanatoryVariables[i];
                        // Stores a reference to cFlow, not a copy, so it shows the array as later
                        // dates overwrite it. ExplanatoryVariable is also shared.
                        boundary.CashFlows = cFlow;
                        boundary.LSMCCoefficients = coefficients.Copy();
                    }

                    /*  Check exercise behaviour and stop */

                    if (i > 0)
                    {
                        for (int s = 0; s < nSimul; s++)
                        {

                            /* Discount factor swap */
                            double disFactorSwap = expVal[i - 1][s] / expVal[i][s];

                            /* Retrieve explanatory variables */
                            double[] explanatory = explanatoryVariables[i][s];

                            /* Get regression */
                            double regressed = 0.0;

                            for (int j = 0; j < nBasis; j++)
                                regressed += coefficients[j] * basis[j].Value(explanatory);

                            /* Rail value only if in the money*/
                            double railValue = explVal[i][s];

                            // Exercise when the exercise value beats the regressed continuation.
                            // Either value is then rolled back to date i-1 by the deflator ratio.
                            if (railValue > lsThreshold && railValue > regressed)
                                cFlow[s] = railValue * disFactorSwap;
                            else
                                cFlow[s] *= disFactorSwap;

                            if (outputBoundaries)
                            {
                                boundary.RegressedValue[s] = regressed;
                                boundary.ExerciseValue[s] = railValue;
                            }
                        }
                    }

                    /* Check exercise behaviour in time 0 */

                    if (i == 0 && outputBoundaries)
                    {
                        // At the first exercise date only the boundary data are filled. Pricing
                        // uses the stored coefficients, not cFlow.
                        for (int s = 0; s < nSimul; s++)
                        {
                            /* Retrieve explanatory variables */
                            double[] explanatory = explanatoryVariables[i][s];

                            /* Get regression */
                            double regressed = 0.0;

                            for (int j = 0; j < nBasis; j++)
                                regressed += coefficients[j] * basis[j].Value(explanatory);

                            /* Rail value */
                            double railValue = explVal[i][s];

                            boundary.RegressedValue[s] = regressed;
                            boundary.ExerciseValue[s] = railValue;
                        }
                    }

                    /* Store the LSMC coefficients */
                    EEs[i] = coefficients;

                    if (outputBoundaries)
                        MCBoundaries[i] = boundary;
                } /* End Looping over Bermudan schedule */
            }

            /* Compute the value of the option as PV of path calls */

            int nSimul2 = method.NumberSimulations;
            double pv2 = 0.0;
            double cpv2 = 0.0;
            double dfTmat2 = df.P(time);
            int nPaths = 0;
            double expectedMat = 0.0;

            /* Loop over simulations */
            for (int s = 1; s <= nSimul2; s++)
            {
                /* Build MC path */
                generator.NextSequenceReal(out double[] randomSeq);
                // Draws continue from the same generator, so these pricing paths differ from the
                // regression paths.
                model.BuildMonteCarloPath(randomSeq);

                /* Evaluate and discount swaption */
                double redempFV = model.Payoff(vanilla, time);
                double discountExpiry = model.ReducedBankAccount(time);
                double cFlowExpiry = redempFV / discountExpiry;

                // Accumulates the European payoff on the same paths; this feeds VanillaPV.
                cpv2 += cFlowExpiry;

                bool hasPaidOff = false;

                // A path exercises at the first date where the exercise value is in the money
                // and exceeds the regressed continuation. Later dates are skipped on that path.
                for (int i = 0; i < nOptions; i++)
                {
                    if (!hasPaidOff)
                    {
                        /* Get exercise factor */
                        double monTmp = timeToMonitor[i];
                        double regressed = 0.0;
                        double[] explanatory = model.ExplanatoryVariables(monTmp);

                        for (int j = 0; j < nBasis; j++)
                            regressed += EEs[i][j] * basis[j].Value(explanatory);

                        /* Evaluate and discount */
                        double redempFV2 = model.Payoff(modelPayoff[i], monTmp) + rebate[i];
                        double discountMonitor = model.ReducedBankAccount(monTmp) / timeDF[i];

                        double discountCashFlow = model.ReducedBankAccount(timeToCashFlow[i]) / timeCFDF[i];
                        redempFV2 = redempFV2 / discountCashFlow * discountMonitor;

                        if (redempFV2 > lsThreshold && redempFV2 > regressed)
                        {
                            hasPaidOff = true;
                            nPaths += 1;
                            // Expected maturity uses the redemption time of the exercised date, or
                            // the expiry time for paths never exercised.
                            expectedMat += timeToCashFlow[i];
                            // Dividing by discountMonitor leaves the payoff times P(T) over the
                            // reduced account at T, which is the value today of the redemption.
                            pv2 += redempFV2 / discountMonitor;
                        }
                    }
                }

                if (!hasPaidOff)
                {
                    // Unexercised paths take the expiry payoff, deflated and then multiplied by
                    // the curve discount factor to expiry.
                    pv2 += cFlowExpiry * dfTmat2;
                    expectedMat += time;
                }
            }

            // A NumberSimulations of zero gives NaN here and in the ratios below.
            pv2 /= nSimul2;
            cpv2 = cpv2 * dfTmat2 / nSimul2;

            /* Scale by expiry discount factor */

            pricingReport = new BermudanSwaptionPricingReport();
            double settlDF = swaption.DiscountCurve().P(settlDate);

            // Today's value is carried forward to the settlement date by dividing by its discount
            // factor.
            pricingReport.PV = pv2 / settlDF;
            pricingReport.VanillaPV = 0.0;
            pricingReport.ExoticOptionPV = pv2;

            if (computeVanilla)
            {
                pricingReport.VanillaPV = cpv2 / settlDF;
                // The exotic part is the early-exercise premium over the vanilla. With no live
                // exercise dates the two PVs agree up to rounding.
                pricingReport.ExoticOptionPV = (double)(pricingReport.PV) - (double)(pricingReport.VanillaPV);
            }

            // The share of pricing paths exercised early; for example, 2,500 of 10,000 gives 0.25.
            pricingReport.EarlyRedemptionProbability = (double)nPaths / nSimul2;
            pricingReport.ExpectedMaturity = expectedMat / nSimul2;
            pricingReport.MCBoundaries = MCBoundaries;
        }
    }
}
