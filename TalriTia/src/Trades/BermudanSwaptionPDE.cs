/*
 * Prices a Bermudan swaption under Hull-White by stepping a one-factor PDE backward on a time grid
 * that includes every kept monitoring and cash-flow time. The swaption payoff seeds the last time
 * cut. At each cut that matches a monitoring time, node values become the larger of continuation
 * and the discounted exercise payoff plus rebate. An optional second grid without exercise gives
 * the vanilla value, and both grids are read at spot 0.0 and forwarded to the settlement date.
 */
using TalriTia.Maths;
using TalriTia.Maths.Interpolations;
using TalriTia.Market;
using TalriTia.Valuation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia.Trades
{
    public class BermudanSwaptionPDE : BermudanSwaptionCalculator
    {
        public override void Calculate(BermudanSwaption swaption, Date pricingDate, Date settlDate)
        {
            /* Set-up domain/MC variables */

            Boolean outputBoundaries = swaption.GetOutputBoundaries();
            Boolean computeVanilla = swaption.GetCalculateAll();
            double eps = 1.0e-8;
            // These casts throw for other types; BermudanSwaption.SetCalculator only picks this
            // class for PDE1F with a supported model.
            HullWhite model = (HullWhite)swaption.Model();
            PDE1F method = (PDE1F)swaption.Method();
            ZeroCurve df = swaption.DiscountCurve().ZeroCurve();
            BermudanMonitoring[] schedule = swaption.BermudanSchedule;
            Date expiry = swaption.Expiry;
            HWSwaption bond = new HWSwaption(swaption, expiry, pricingDate, model);
            DayCounter dc = new ModelDayCounter();
            double time = dc.YearFraction(pricingDate, expiry);
            double[] timeGrid = TimeGridTools.HomogeneousGrid(time, method.TimeGrid.HomogeneousSteps);

            /* Get the bermudan schedule */

            int nBermudan = schedule.Length;
            List<double> listTime = new List<double>();
            List<double> listTimeCF = new List<double>();
            List<double> listRebate = new List<double>();
            List<HWSwaption> listVanilla = new List<HWSwaption>();

            for (int i = 0; i < nBermudan; i++)
            {
                BermudanMonitoring tmp = schedule[i];

                // Unlike the Monte Carlo filter, the monitoring date is not checked against the
                // pricing date; an earlier one gives a negative year fraction.
                if (tmp.Redemption > pricingDate && tmp.Include)
                {
                    listTime.Add(dc.YearFraction(pricingDate, tmp.Monitoring));
                    listTimeCF.Add(dc.YearFraction(pricingDate, tmp.Redemption));
                    listRebate.Add(tmp.Rebate);
                    listVanilla.Add(new HWSwaption(swaption, tmp.Monitoring, pricingDate, model));
                }
            }

            double[] timeToMonitor = listTime.ToArray();
            double[] timeToCashFlow = listTimeCF.ToArray();
            double[] rebate = listRebate.ToArray();
            HWSwaption[] vanilla = listVanilla.ToArray();

            /* Set the time-grid */

            timeGrid = VectorAlgebra.MergeVectors(timeGrid, timeToMonitor);
            timeGrid = VectorAlgebra.MergeVectors(timeGrid, timeToCashFlow);
            PDEBoundary[] pdeBoundaries = new PDEBoundary[timeToMonitor.Length];
            // Times within 1e-8 of each other are merged into one point. Sorting is needed because
            // the loop walks from the last index down.
            timeGrid = TimeGridTools.RemoveNegative(timeGrid, eps);
            timeGrid = timeGrid.RemoveDuplicates(eps);
            Array.Sort(timeGrid);
            int tmax = timeGrid.Length - 1;

            /* Set-up spot grid */
            time = timeGrid.Max();
            int nPoints = method.SpotMesh;
            double maxSpot;
            double[] spotGrid = model.SpotGrid(time, nPoints, method.DownPercentile, method.UpPercentile, out maxSpot);

            /* Get schemes */
            PDEScheme1F scheme = method.Scheme();
            scheme.SetSize(nPoints, maxSpot);

            /* Set-up PDE boundaries */
            double[] boundaryExpiry = new double[nPoints + 1].Set(0.0);
            double[] bFace = new double[nPoints + 1].Set(0.0);
            double[] bVanFace = new double[nPoints + 1].Set(0.0);
            double[] bVanExpiry = new double[nPoints + 1].Set(0.0);

            bond.AddInitialBoundary(ref boundaryExpiry, spotGrid);
            bFace = boundaryExpiry.Copy();

            if (computeVanilla)
            {
                bond.AddInitialBoundary(ref bVanFace, spotGrid);
                bVanExpiry = bVanFace.Copy();
            }

            /* Perform the double time-loop */

            for (int s = tmax; s >= 1; s--)
            {

                /* Get the two boundaries */

                double timeCutStart = timeGrid[s - 1];
                double timeCutEnd = timeGrid[s];
                // Ratio of curve discount factors over the step: 0.985/0.99 gives about 0.99495
                // and alpha about 0.00506. The two edge nodes are simply discounted by this ratio.
                double discountFac = df.P(timeCutEnd) / df.P(timeCutStart);

                bFace[0] = boundaryExpiry[0] * discountFac;
                bFace[nPoints] = boundaryExpiry[nPoints] * discountFac;

                if (computeVanilla)
                {
                    bVanFace[0] = bVanExpiry[0] * discountFac;
                    bVanFace[nPoints] = bVanExpiry[nPoints] * discountFac;
                }

                /* Reduce MPDE from a time cut to the next */

                double alpha = -Math.Log(discountFac);
                // Fills bFace at timeCutStart from boundaryExpiry at timeCutEnd; the last argument
                // counts steps already taken, 0 on the first.
                model.ReducePDE1F(ref bFace, boundaryExpiry, spotGrid, timeCutStart, timeCutEnd, alpha, scheme, tmax - s);

                if (computeVanilla)
                    model.ReducePDE1F(ref bVanFace, bVanExpiry, spotGrid, timeCutStart, timeCutEnd, alpha, scheme, tmax - s);

                /* Does the time-cut at stake contains an exercise date ??*/
                if (timeToMonitor.Contains(timeCutStart, out int idx, eps))
                {
                    /* This is an exercise date. We add the exercise computation */
                    PDEBoundary boundary = null;

                    if (outputBoundaries)
                    {
                        boundary = new PDEBoundary();

                        boundary.Index = idx;
                        boundary.MonitoringTime = timeToMonitor[idx];
                        boundary.ExplanatoryVariable = spotGrid.Copy();
                        boundary.ContinuationValue = (new double[nPoints + 1]);
                        boundary.ExerciseValue = (new double[nPoints + 1]);
                    }
                    /* Determine payoff of bond - Add cash-flows path-wise - No ex post discounting */

                    double[] bVanPay = new double[nPoints + 1].Set(0.0);
                    vanilla[idx].AddInitialBoundary(ref bVanPay, spotGrid);

                    double rebTemp = rebate[idx];
                    double cflowdf = df.P(timeCutStart);
                    // Moves the exercise payoff from the redemption time back to the monitoring
                    // time: payoff 2.0 plus rebate 0.5, with factors 0.98 and 0.99, gives about
                    // 2.4747.
                    double discountFacCF = df.P(timeToCashFlow[idx]) / cflowdf;

                    for (int i = 0; i < nPoints + 1; i++)
                    {
                        double valContinuation = bFace[i];
                        double valExercise = (bVanPay[i] + rebTemp) * discountFacCF;

                        // Taking the larger value at each node encodes the holder's optimal
                        // exercise; the vanilla grid skips this step.
                        bFace[i] = Math.Max(valExercise, valContinuation);

                        if (outputBoundaries)
                        {
                            boundary.ContinuationValue[i] = valContinuation;
                            boundary.ExerciseValue[i] = valExercise;
                        }
                    }

                    if (outputBoundaries)
                        pdeBoundaries[idx] = boundary;
                }

                /* If not at the first iteration then save bond's levels into old
                    buffer */

                if (s != 1)
                {
                    boundaryExpiry = bFace.Copy();
                    if(computeVanilla)
                        bVanExpiry = bVanFace.Copy();
                }
            } /* End dual-loop */

            pricingReport = new BermudanSwaptionPricingReport();
            LinearInterpolation interp = new LinearInterpolation(1.0000000000000002e-14);
            interp.SetExtrapolation("None");
            // Extrapolation is off, so spot 0.0 must lie within spotGrid.
            interp.SetGrids(spotGrid, bFace);
            double settlDF = swaption.DiscountCurve().P(settlDate);
            // Dividing by the settlement discount factor expresses the value at the settlement
            // date.
            pricingReport.PV = interp.Interpolate(0.0) / settlDF;

            if (computeVanilla)
            {
                interp.SetGrids(spotGrid, bVanFace);
                pricingReport.VanillaPV = interp.Interpolate(0.0) / settlDF;

                pricingReport.ExoticOptionPV = (double)(pricingReport.PV) - (double)(pricingReport.VanillaPV);
                // The PDE tracks no paths, so these path statistics are reported as N/A.
                pricingReport.EarlyRedemptionProbability = "N/A";
                pricingReport.ExpectedMaturity = "N/A";
            }

            // Entries stay null when boundaries are not requested.
            pricingReport.PDEBoundaries = pdeBoundaries;
        }
    }
}
