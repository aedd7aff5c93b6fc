using TalriTia.Market;
using TalriTia.Maths;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;
using TalriTia.Trades;
using TalriTia.Valuation;
using System;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// The key point is to recognize the coupon of the swap rate swap is maturity(time) 
    /// which means its cash injection (income) date is also depend on the maturity anticipated.
    /// Therefore suppose for each CMS caplet the switching option exercised date 
    /// is at the anticipated maturity; 
    /// then the coupon payment day deviated from the original CMS caplet payment day. 
    /// </summary>

    public class CMSCalculator
    {
        private int NumberStrikes;
        private double Confidence;
        /// <summary>
        /// aLSR and bLSR hold the linear fit a*S + b. Every Oplets call overwrites them in
        /// CalibrateSwapRateModel, and CalculateOptionWeights reads them afterwards, so calibration
        /// must come before the weights.
        /// </summary>
        private double aLSR;
        private double bLSR;
        private double MeanReversion;
        private string NumeraireRatioModel; // Numeraire ratio model (only LSR is supported)
        private string LinearType; // Pelsser or HullWhite for LSR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nStrikes"> Number of strikes </param>
        /// <param name="confidence"> Threshold for minimum and maximum strike </param>
        /// <param name="meanReversion"> Mean reversion used by the HullWhite linear type </param>
        /// <param name="ratioModel"> Numeraire ratio model, only LSR is supported
        /// - LSR = linear swap rate, i.e. CR = A*SR + B</param>
        /// <param name="linearType"> Linear and mean reversion type for LSR method (Pelsser or HullWhite) </param>
        public CMSCalculator(int nStrikes,
                             double confidence,
                             double meanReversion,
                             string ratioModel,
                             string linearType)
        {
            NumberStrikes = nStrikes;
            Confidence = confidence;
            MeanReversion = meanReversion;
            NumeraireRatioModel = ratioModel;
            LinearType = linearType;
        }

        /// <summary>
        /// Shrunked condensed calculation function 
        /// Gives the forward value of a CMS coupon (caplet)
        /// anticipated option value = forward value. consider convexity adjustment.
        /// </summary>
        public double Forward(ISwaptionModel model,
                              Date pricingDate,
                              Date fixing,
                              CMSIndex cms,
                              double swapRate)
        {
            // With pay equal to fixing the rescaling ratio in Oplets is 1. Parity then gives the
            // adjusted forward as swapRate plus the replicated call minus the replicated put, both
            // struck at swapRate.
            double caplet, floorlet;
            Oplets(model, pricingDate, fixing, fixing, cms, swapRate, 
                true, out caplet, true, out floorlet);
            return caplet - floorlet + swapRate;
        }

        /// <summary>
        /// Shrunked condensed calculation function
        /// Gives the option value of a CMS coupon (caplet)
        /// </summary>
        public double Option(ISwaptionModel model,
                             Date pricingDate,
                             Date fixing,
                             Date pay,
                             CMSIndex cms,
                             double strike,
                             bool isCall)
        {
            double caplet, floorlet;
            // Only one side is computed. For a call the floorlet flag is false; for a put the
            // caplet flag is false and the floorlet lands in caplet, which is returned either way.
            if (isCall)
            {
                double dummy;
                Oplets(model, pricingDate, fixing, pay, cms, strike, isCall,
                    out caplet, !isCall, out dummy);
            }
            else
            {
                double dummy;
                Oplets(model, pricingDate, fixing, pay, cms, strike, isCall,
                    out dummy, !isCall, out caplet);
            }
            return caplet;
        }

        /// <summary>
        /// Main calculation function, obtain optlet prices and forward values
        /// </summary>
        private void Oplets(ISwaptionModel model, Date pricingDate, Date fixing, Date pay,
            CMSIndex cms, double strike, bool calculateCaplet, out double caplet,
            bool calculateFloorlet, out double floorlet)
        {

            // 1. set up anticipated and related objects

            YieldCurve discCurve = cms.DiscountCurve();
            YieldCurve projCurve = cms.ProjectionCurve();
            IRSScheduler generator = cms.Scheduler();
            Date maturity = cms.Maturity(fixing);
            double annuity = cms.Annuity(fixing); // annuity on the switching option.
            double forward = cms.Forward(fixing); // forward on the switching option.
            Period term = cms.Term();
            double discountToFix = discCurve.P(fixing);
            double discToPay = discCurve.P(pay);
            var dayCounter = new ModelDayCounter();
            double time = dayCounter.YearFraction(pricingDate, fixing);

            // 5. cached random variables between pricingDate and fixing
            model.SetCache(pricingDate, fixing, cms);

            // 6. Obtain volatility and lognormal boundaries
            double vol = model.BlackVolatilityWithCache(1.0) * Math.Sqrt(time);
            // vol is the total standard deviation to fixing. It comes from one volatility read
            // with argument 1.0, so the grid bounds are the same for every strike.
            double vol2 = Math.Pow(vol, 2);
            double invPhiConf = NormalFunction.CumulativeInverse(Confidence);
            // left and right are the lower and upper Confidence quantiles of a lognormal with mean
            // forward. Example: forward 0.03, vol 0.2 and Confidence 0.99 (inverse 2.326) give
            // left 0.0185 and right 0.0468. Confidence must exceed 0.5 for left to lie below
            // right.
            double left = forward * Math.Exp(-0.5 * vol2 - vol * invPhiConf);
            double right = forward * Math.Exp(-0.5 * vol2 + vol * invPhiConf);
            double[] sGrid = new double[NumberStrikes + 1];

            // 7. Create lognormal distribution centered at the forward, equal probability
            sGrid[0] = Math.Log(left);
            // The points are evenly spaced in log strike, NumberStrikes + 1 of them from left to
            // right inclusive.
            double stepS = (Math.Log(right) - sGrid[0]) / NumberStrikes;
            for (int i = 1; i < NumberStrikes + 1; i++)
                sGrid[i] = sGrid[i - 1] + stepS;
            for (int i = 0; i < NumberStrikes + 1; i++)
                sGrid[i] = Math.Exp(sGrid[i]);
            // These are the second and second-to-last grid points. NumberStrikes must be at least
            // 1 for sGrid[NumberStrikes - 1] to exist, and below 3 leftStrike is not below
            // rightStrike.
            double leftStrike = sGrid[1];
            double rightStrike = sGrid[NumberStrikes - 1];

            // 8. Calibrates swap rate model
            CalibrateSwapRateModel(fixing, pay, maturity,
                generator, discCurve, projCurve, annuity, forward);

            // 11. Calculate replication weights for the call
            if (calculateCaplet)
            {
                bool isCaplet = true;
                double[] repStrikes;
                double[] weights;
                CalculateOptionWeightStrikes(sGrid, strike, isCaplet, out repStrikes, out weights);
                // The branches cover strikes inside the grid, in the outermost cell and beyond the
                // bounds. At or beyond right the single term is priced at right, not at the
                // strike.
                if (strike > rightStrike && strike < right)
                    caplet = weights.Back() * model.BlackPriceWithCache(strike, isCaplet);
                else if (strike >= right)
                    caplet = weights.Back() * model.BlackPriceWithCache(right, isCaplet);
                else if (strike < leftStrike && strike > left)
                {
                    caplet = 0.0;
                    for (int i = 0; i < repStrikes.Length; i++)
                        caplet += weights[i] * model.BlackPriceWithCache(
                            repStrikes[i], isCaplet);
                }
                else if (strike <= left)
                {
                    // Below left, the call at the strike is the call at left plus the gap (left -
                    // strike) scaled by annuity/discountToFix; probability mass below left is
                    // ignored.
                    caplet = weights[0] * (model.BlackPriceWithCache(left, isCaplet)
                        + annuity / discountToFix * (left - strike));
                    for (int i = 1; i < repStrikes.Length; i++)
                        caplet += weights[i] * model.BlackPriceWithCache(
                            repStrikes[i], isCaplet);
                }
                else
                {
                    caplet = weights[0] * model.BlackPriceWithCache(
                        repStrikes[0], isCaplet);
                    for (int i = 1; i < repStrikes.Length; i++)
                        caplet += weights[i] * model.BlackPriceWithCache(
                            repStrikes[i], isCaplet);
                }
                // Rescales by P(fixing)/P(pay); with pay equal to fixing, as in Forward, the
                // factor is 1.
                caplet *= discountToFix / discToPay;
            }
            else
                caplet = 0.0;

            // 12. Calculate replication weights for the put
            if (calculateFloorlet) // produce floorlet
            {
                bool isCaplet = false;
                double[] repStrikes;
                double[] weights;
                CalculateOptionWeightStrikes(sGrid, strike, isCaplet, out repStrikes, out weights);
                // This mirrors the caplet branches with left and right swapped. Below left the put
                // is priced at left, and at or above right it is the put at right plus the gap
                // (strike - right).
                if (strike < leftStrike && strike > left)
                    floorlet = weights.Back() * model.BlackPriceWithCache(strike, isCaplet);
                else if (strike <= left)
                    floorlet = weights.Back() * model.BlackPriceWithCache(left, isCaplet);
                else if (strike > rightStrike && strike < right)
                {
                    floorlet = 0.0;
                    for (int i = 0; i < repStrikes.Length; i++)
                        floorlet += weights[i] * model.BlackPriceWithCache(
                            repStrikes[i], isCaplet);
                }
                else if (strike >= right)
                {
                    floorlet = weights[0] * (model.BlackPriceWithCache(right, isCaplet)
                        + annuity / discountToFix * (strike - right));
                    for (int i = 1; i < repStrikes.Length; i++)
                        floorlet += weights[i] * model.BlackPriceWithCache(
                            repStrikes[i], isCaplet);
                }
                else
                {
                    floorlet = weights[0] * model.BlackPriceWithCache(
                        repStrikes[0], isCaplet);
                    for (int i = 1; i < repStrikes.Length; i++)
                        floorlet += weights[i] * model.BlackPriceWithCache(
                            repStrikes[i], isCaplet);
                }
                floorlet *= discountToFix / discToPay;
            }
            else
                floorlet = 0.0;
        }

        /// <summary>
        /// Fits CR = aLSR*S + bLSR. Only "LSR" with "Pelsser" or "HullWhite" is accepted, compared
        /// case-sensitively; anything else throws.
        /// </summary>
        private void CalibrateSwapRateModel(Date fixing, Date pay, Date maturity,
                                            IRSScheduler generator, YieldCurve swapDiscCurve,
                                            YieldCurve swapProjCurve, double annuity, double swapRate)
        {
            if (NumeraireRatioModel == "LSR")
            {
                double discToPay = swapDiscCurve.P(pay);
                LegSchedule floatLeg = generator.Schedule(1, fixing, maturity);
                double[] accruals = floatLeg.Accrual;
                if (LinearType == "Pelsser")
                {
                    double accSum = 0.0;
                    for (int i = 0; i < accruals.Length; i++)
                        accSum += accruals[i];
                    // b is one over the sum of float accruals, and a makes a*swapRate + b equal
                    // discToPay/annuity. Example: ten accruals of 0.5 give b 0.2; with discToPay
                    // 0.95, annuity 4.5 and swapRate 0.03, a = (0.2111 - 0.2)/0.03 = 0.370.
                    bLSR = 1.0 / accSum;
                    aLSR = (discToPay / annuity - bLSR) / swapRate;
                }
                else if (LinearType == "HullWhite")
                {
                    Date[] accStarts = floatLeg.AccrualStart;
                    Date[] pays = floatLeg.Pay;
                    LegSchedule fixLeg = generator.Schedule(2, fixing, maturity);
                    double a = MeanReversion;

                    double pvbp = 0.0;
                    // Each float accrual is weighted by its discount factor and by B from fixing
                    // to its pay date.
                    for (int i = 0; i < accruals.Length; i++)
                        pvbp += accruals[i] * swapDiscCurve.P(pays[i]) * B(a, fixing, pays[i]);
                    double z = pvbp / annuity;
                    double u = swapDiscCurve.P(accStarts[0]);
                    Date lastPay = pays.Back();
                    double v = swapDiscCurve.P(lastPay);

                    // Determines the correct spread on the underlying float leg
                    double[] fltSpread = FloatLegDecomposer.AdjustmentToFlt(
                        swapDiscCurve, swapProjCurve, fixLeg);
                    Date[] startsFix = fixLeg.AccrualStart;
                    double spdTerm = 0.0;
                    // A coupon with spread s is worth (1 + s) P(start) - P(pay), so s is
                    // discounted, and weighted by B, at its accrual start.
                    for (int i = 0; i < fltSpread.Length; i++)
                        spdTerm += swapDiscCurve.P(startsFix[i]) * fltSpread[i] * B(a, fixing, startsFix[i]);
                    // A den of zero, when z equals B(a, fixing, pay), makes aLSR zero; a num of
                    // zero gives an infinite or NaN aLSR.
                    double den = discToPay * (z - B(a, fixing, pay));
                    double num = v * B(a, fixing, lastPay)
                        - u * B(a, fixing, accStarts[0]) + annuity * swapRate * z - spdTerm;

                    // Set calibrated replication parameters for LSR
                    aLSR = den / num;
                    // As in Pelsser, the fitted line passes through (swapRate, discToPay/annuity).
                    bLSR = discToPay / annuity - aLSR * swapRate;
                }
                else
                    throw new Exception("Linear replication type not supported: " + LinearType);
            }
            else
                throw new Exception("Replication model not supported: " + NumeraireRatioModel);
        }

        private void CalculateOptionWeightStrikes(double[] sGrid, double strike, bool isCaplet,
            out double[] repStrikes, out double[] weights)
        {
            if (isCaplet)
            {
                // Capping ub at the last index keeps the loops inside the grid when the strike
                // lies above every point. numberAbove is then 1 and only the strike itself is
                // used.
                int ub = Math.Min(sGrid.UpperBound(strike), sGrid.Length - 1);
                int numberAbove = Math.Max(NumberStrikes + 1 - ub, 1);
                repStrikes = new double[numberAbove];
                repStrikes[0] = strike;
                for (int i = 1; i < numberAbove; i++)
                    repStrikes[i] = sGrid[ub + i - 1];
                // evalStrikes carries one more grid point than repStrikes so that the last weight
                // has a right neighbour. Example: NumberStrikes 4 and ub 2 give repStrikes {K, s2,
                // s3} and evalStrikes {K, s2, s3, s4}.
                double[] evalStrikes = new double[numberAbove + 1];
                evalStrikes[0] = strike;
                for (int i = 1; i < numberAbove + 1; i++)
                    evalStrikes[i] = sGrid[ub + i - 1];
                weights = CalculateOptionWeights(evalStrikes);
            }
            else
            {
                int ub = Math.Max(sGrid.UpperBound(strike) - 1, 0);
                // A strike equal to grid point ub would enter repStrikes twice; stepping down one
                // keeps it from being priced twice.
                if (ub > 0 && strike.EqualTo(sGrid[ub], 1e-13))
                    ub -= 1;
                int numberBelow = Math.Max(ub + 1, 1);
                repStrikes = new double[numberBelow];
                repStrikes[0] = strike;
                // Grid points are taken in descending order, so the spacing differences in
                // CalculateOptionWeights come out negative for the floorlet.
                for (int i = 1; i < numberBelow; i++)
                    repStrikes[i] = sGrid[ub - i + 1];
                double[] evalStrikes = new double[numberBelow + 1];
                evalStrikes[0] = strike;
                for (int i = 1; i < numberBelow + 1; i++)
                    evalStrikes[i] = sGrid[ub - i + 1];
                weights = CalculateOptionWeights(evalStrikes);
            }
        }

        private double[] CalculateOptionWeights(double[] evalStrikes)
        {
            // evalStrikes needs at least two entries. The first weight is the level a*e1 + b and
            // the others are a times the central spacing; {K, s2, s3, s4} gives a*s2 + b, a*(s3 -
            // K) and a*(s4 - s2).
            int numw = evalStrikes.Length - 1;
            double[] weights = new double[numw];
            for (int i = 0; i < numw; i++)
            {
                if (i == 0)
                    weights[0] = aLSR * evalStrikes[1] + bLSR;
                else
                    weights[i] = aLSR * (evalStrikes[i + 1] - evalStrikes[i - 1]);
            }
            return weights;
        }

        private double B(double a, Date t, Date T)
        {
            var dayCounter = new ModelDayCounter();
            double delta = dayCounter.YearFraction(t, T);
            // When |a| is below 1e-6, (1 - exp(-a*delta))/a tends to 0/0, so its limit, the year
            // fraction, is returned instead. Example: a 0.03 and delta 5 give 4.643.
            if (Math.Abs(a) < 1e-6)
                return delta;
            return (1.0 - Math.Exp(-a * delta)) / a;
        }
    }
}
