using System;
using System.Linq;
using TalriTia.Maths.Functions;
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Values CMS spread coupons by static replication with swaptions, using a linear swap-rate
    /// model for the numeraire ratio.
    /// </summary>
    public class ReplicationMethod : Method
    {
        public int NumberStrikes {get; set;}
        public double Confidence { get; set; }
        public string NumeraireRatioModel {get; set;}
        public string LinearType {get; set;}
        public double MeanReversion { get; set; }
        public double DownPercentile { get; set; }
        public double UpPercentile { get; set; }
        public int IntegralPoints { get; set; }
        private double aLSR;
        private double bLSR;


        /// <summary>
        /// Only unpaid cash flows are priced. Each flow is discounted to its pay date and divided
        /// by the discount factor at settlDate, so the PV is as of settlement.
        /// </summary>
        public override SwapPricingReport CalculateSwap(Date pricingDate, Date settlDate, Swap swap)
        {
            Model model = swap.Model();
            ReplicationMethod method = (ReplicationMethod)swap.Method();
            PowerCMSSwap cSwap = (PowerCMSSwap)swap;
            YieldCurve discCurve = swap.DiscountCurve();
            PowerLeg structLeg = cSwap.StructuringLeg;
            PowerCashFlow[] structCf = structLeg.CashFlows().Where(x => !x.IsPaid()).Cast<PowerCashFlow>().ToArray();
            FundingLeg fundLeg = cSwap.FundingLeg;
            SpreadCashFlow[] fundCf = fundLeg.CashFlows().Where(x => !x.IsPaid()).Cast<SpreadCashFlow>().ToArray();

            double payment = discCurve.P(settlDate);

            // Structuring leg
            int num = structCf.Length;
            double[] udlCf = new double[num];
            double structSign = structLeg.Sign();
            CMSSpreadIndex index = (CMSSpreadIndex)structLeg.Indexes()[0];
            for (int i = 0; i < num; i++)
            {
                PowerCashFlow cF = structCf[i];
                double replication;
                // Fixed flows use their recorded value instead of a replication price.
                if (cF.IsFixed())
                    replication = cF.FixingValue();
                else
                    replication = method.CMSSpreadOption(settlDate, cF, index, model);
                // Example: P(pay) = 0.95, P(settl) = 0.99, notional 1e6, accrual 0.5, rate 0.02,
                // sign +1 gives 9500 / 0.99, about 9596.
                udlCf[i] = discCurve.P(cF.Pay) * structSign * cF.Notional * cF.Acc * replication / payment;
            }

            // Funding leg
            int num2 = fundCf.Length;
            double[] udlFund = new double[num2];
            double fundSign = fundLeg.Sign();

            LiborIndex fundIndex = (LiborIndex)fundLeg.Indexes()[0];
            YieldCurve proj = fundIndex.ProjectionCurve();
            for (int i = 0; i < num2; i++)
            {
                SpreadCashFlow cF = fundCf[i];
                double replication;
                // Spread is in basis points, so 25 adds 0.0025 to the projected forward.
                if (cF.IsFixed())
                    replication = cF.FixingValue();
                else
                    replication = fundIndex.Forward(cF.Fixing) + cF.Spread / 10000.0;
                udlFund[i] = discCurve.P(cF.Pay) * fundSign * cF.Notional * cF.Acc * replication / payment;
            }

            // Calculate PV of each cash-flow depending on its type and model.
            double udlTot = 0.0;
            double udlExo = 0.0;
            for (int i = 0; i < udlCf.Length; i++)
            {
                udlTot += udlCf[i];
            }
            // The exotic totals equal the underlying totals, because both legs are valued the same
            // way here.
            udlExo += udlTot;

            // Calculate PV of each cash-flow depending on its type and model.
            double fundTot = 0.0;
            double fundExo = 0.0;
            for (int i = 0; i < udlFund.Length; i++)
            {
                fundTot += udlFund[i];
            }
            fundExo += fundTot;


            // Assemble a crude report object.
            SwapPricingReport report = new SwapPricingReport();
            double pv = udlExo + fundExo;
            report.PV = pv;
            if (swap.GetCalculateAll())
            {
                // Calculate the accrued for each leg
                double legAccrued = structLeg.Accrued();
                double fundAccrued = fundLeg.Accrued();
                double accrued = legAccrued + fundAccrued;
                // Populate totals
                double udlAllTotal = udlTot + fundTot;
                // Each total is stored as value, value minus accrued, and accrued.
                report.UnderlyingTotals[0].SetValues(udlAllTotal, udlAllTotal - accrued, accrued);
                report.UnderlyingTotals[1].SetValues(udlTot, udlTot - legAccrued, legAccrued);
                report.UnderlyingTotals[2].SetValues(fundTot, fundTot - fundAccrued, fundAccrued);
                //we pass a bool to check if the cash flow have been paid.
                report.UnderlyingLeg1CashFlows = report.ReportFutureCashFlows(pricingDate, swap.Leg1(), udlCf.ToObject(), false);
                report.UnderlyingLeg2CashFlows = report.ReportFutureCashFlows(pricingDate, swap.Leg2(), udlFund.ToObject(), false);

                report.ExoticTotals[0].SetValues(pv, pv - accrued, accrued);
                report.ExoticTotals[1].SetValues(udlTot, udlTot - legAccrued, legAccrued);
                report.ExoticTotals[2].SetValues(fundTot, fundTot - fundAccrued, fundAccrued);

                ModelDayCounter dayCounter = new ModelDayCounter();
                // Maturity is the later of the two legs' last unpaid pay dates.
                Date maturity = structCf.Back().Pay > fundCf.Back().Pay ?  structCf.Back().Pay : fundCf.Back().Pay;
                double tm = dayCounter.YearFraction(settlDate, maturity);
                report.Maturity = maturity;
                report.TimeToMaturity = tm;
                report.ExpectedMaturity = maturity;
                report.TimeToExpectedMaturity = tm;
                // Nothing here models early termination, so the expected maturity equals the final
                // maturity and the probability is 0.
                report.EarlyRedemptionProbability = 0.0;
            }

            return report;
        }


        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // At least 3 strikes keep sLower = grid[1] strictly below sUpper = grid[NumberStrikes
            // - 1] in CMSOption.
            if (NumberStrikes < 3)
                throw new Exception("Insufficient number of replication strikes: minimum 3");
        }


        /// <summary>
        /// Handles four cases: no index or zero gearing, cms1 only, cms2 only, and both. Strike and
        /// floor come in percent and are divided by 100.
        /// </summary>
        public double CMSSpreadOption(Date valDate, PowerCashFlow cf, CMSSpreadIndex spreadIndex, Model model)
        {
            // Control
            double eps = 1e-8;
            // Perform type cast
            ISwaptionModel iModel;
            if (model is ISwaptionModel)
                iModel = (ISwaptionModel)model;
            else
                throw new Exception("Invalid model for CMS replication");
            // This method can only efficiently price:
            //  1. Caps and floors with non-negative coefficients, less than 2 CMS indexes.
            double doubleFloor;
            bool succeedParsFloor = Double.TryParse(cf.Floor, out doubleFloor);
            doubleFloor = doubleFloor / 100;
            double doubleCap;
            bool succeedParsCap = Double.TryParse(cf.Cap, out doubleCap);
            // The floor must parse as a number. A cap that parses as a number is rejected, so only
            // flows whose cap is not a plain number get priced.
            if (!succeedParsFloor || succeedParsCap)    //we can only parse floats not arrays
            {
                throw new Exception("CMS cash-flow type not supported");
            }

            Date fixing = cf.Fixing;
            Date pay = cf.Pay;
            CMSIndex cms1 = spreadIndex.CMS1();
            CMSIndex cms2 = spreadIndex.CMS2();
            //we have to find the aux values of -spreadIndex.Coeff=cms1 and +spreadIndex.Coeff2=cms2 respectively
            double w1 = spreadIndex.Coeff1;
            bool zeroW1 = w1.EqualTo(0.0, eps);
            double w2 = spreadIndex.Coeff2;
            bool zeroW2 = w2.EqualTo(0.0, eps);
            double gearing = cf.Gearing;
            // Example: 1.5 becomes 0.015.
            double strike = cf.Strike / 100.0;
            if (zeroW2 && gearing < -eps)
                throw new Exception("Negative gearing not supported for caplets");
            // && binds tighter than ||, so this rejects a negative first coefficient, or a
            // positive second coefficient together with positive gearing.
            if (w1 < -eps || w2 > eps && gearing > eps)
                throw new Exception("Invalid CMS spread definition: first coefficient must be positive, second must be negative");

            // If any of the coefficients is zero, there is only one CMS index, which is cms1, otherwise they are positive and negative.
            // If there is only one CMS, the payoff is:
            //   strike + gearing * (w1 * cms1(t))
            // We may apply the appropriate form
            double output;
            // Again && binds first: both coefficients zero, or zero gearing, leaves a
            // deterministic coupon.
            if (zeroW1 && zeroW2 || gearing.EqualTo(0.0, eps))
                output = Math.Max(strike, doubleFloor);
            // If there are two CMS but there is a zero coefficient, payoff is replicated as an option
            // on a single CMS, by using a smile alike created with the available indexes. Again, optimize.
            else if (zeroW2)
            {
                if (strike - doubleFloor > -eps)
                    throw new Exception("CMS configuration not supported.");
                // max(strike + g*w1*S, floor) = floor + g*w1*max(S - K, 0) with K = (floor -
                // strike) / (g*w1). Example: floor 0.01, strike -0.005, g = 1, w1 = 1 gives K =
                // 0.015.
                double firstStrike = -((strike - doubleFloor) / gearing/ w1);
                if(firstStrike < eps)
                    throw new Exception("CMS configuration not supported.");

                CMSOption(model, valDate, fixing, pay, cms1, firstStrike, true, out double cap1, false, out double floor1);
                output = doubleFloor + gearing * w1 * cap1;
            }
            else if (zeroW1)
            {
                // With w2 < 0 the index term only lowers the coupon, so a strike at or below the
                // floor leaves just the floor.
                if (strike - doubleFloor < eps) // implicitly, the floor is positive
                    output = doubleFloor;
                else
                {
                    // max(strike + g*w2*S, floor) = floor - g*w2*max(K - S, 0) with K = (floor -
                    // strike) / (g*w2), positive when g*w2 < 0. Example: floor 0, strike 0.02, g =
                    // 1, w2 = -1 gives K = 0.02.
                    double secondStrike = -((strike - doubleFloor) / gearing / w2);
                    if (secondStrike < eps)
                        throw new Exception("CMS configuration not supported.");
                    CMSOption(model, valDate, fixing, pay, cms2, secondStrike, false, out double cap2, true, out double floor2);
                    output = doubleFloor - gearing * w2 * floor2;
                }
            }
            // Payoff is a spread option on two CMS rates. Path within. Pricing by approximation, CR for caplet
            else
            {
                cms1.DiscountCurve();
                cms1.ProjectionCurve();
                Period term1 = cms1.Term();
                double forward1 = cms1.Forward(fixing);
                // Each forward is convexity-adjusted by replication before entering the two-rate
                // formula.
                double adjustedForward1 = AdjustedForward(model, valDate, fixing, cms1, forward1);
                double vol1 = iModel.BlackVolatility(valDate, fixing, term1, 1.0);
                cms2.DiscountCurve();
                cms2.ProjectionCurve();
                Period term2 = cms2.Term();
                double forward2 = cms2.Forward(fixing);
                double adjustedForward2 = AdjustedForward(model, valDate, fixing, cms2, forward2);
                double vol2 = iModel.BlackVolatility(valDate, fixing, term2, 1.0);
                double t = new ModelDayCounter().YearFraction(valDate, fixing);
                // Gearing is nonzero here because the zero case returned earlier. The strike is
                // scaled by 1 / gearing and the result is multiplied back.
                output = gearing * BlackSpread.ForwardOption(t, adjustedForward1, vol1, adjustedForward2, vol2,
                    spreadIndex.Correlation, w1, w2, strike / gearing, 1, -7, 7, 64);
            }
            return output;
        }

        /// <summary>
        /// Parity: caplet minus floorlet at the same strike is the expected rate minus that strike,
        /// so adding the swap rate gives the adjusted forward. Pay equals fixing, so the final
        /// P(fixing) / P(pay) rescaling is 1.
        /// </summary>
        private double AdjustedForward(Model model, Date valDate, Date fixing, CMSIndex cms, double swapRate)
        {
            // We use a caplet and floorlet struck at the swap rate to compute the adjustment
            CMSOption(model, valDate, fixing, fixing, cms, swapRate, true, out double caplet, true, out double floorlet);
            return (caplet - floorlet) + swapRate;
        }

        /// <summary>
        /// An output whose flag is false is returned as 0.
        /// </summary>
        private void CMSOption(Model model, Date valDate, Date fixing, Date pay, CMSIndex cms, double strike,
            bool calculateCaplet, out double caplet, bool calculateFloorlet, out double floorlet)
        {
            // Perform type cast
            ISwaptionModel iModel = (ISwaptionModel)model;

            // Extra data for the swap rate model
            YieldCurve swapDiscCurve = cms.DiscountCurve();
            YieldCurve swapProjCurve = cms.ProjectionCurve();
            IRSScheduler schedGenerator = cms.Scheduler();

            Date maturity = cms.Maturity(fixing);
            double annuity = cms.Annuity(fixing);
            double swapRate = cms.Forward(fixing);
            Period term = cms.Term();
            double swapDiscFix = swapDiscCurve.P(fixing);
            double swapDiscPay = swapDiscCurve.P(pay);

            // Here we calculate the forward measure swaption volatility and the forward swap rate at the vertex of the model
            // The strikes for the different ATM swaptions are internally computed.
            // Build swaption ATM strikes
            ModelDayCounter dayCounter = new ModelDayCounter();
            double t = dayCounter.YearFraction(valDate, fixing);
            // Total standard deviation to fixing. At t = 0 both range bounds collapse onto the
            // swap rate.
            double volatility = iModel.BlackVolatility(valDate, fixing, term, 1.0) * Math.Sqrt(t);
            double varVol = Math.Pow(volatility, 2.0);
            // Confidence must lie in (0, 1). Above 0.5 it keeps iLowerStrike below iUpperStrike.
            double normalizedPercentile = NormalFunction.CumulativeInverse(Confidence);
            // Example: swap rate 0.03, volatility 0.2, Confidence 0.99 (quantile about 2.326)
            // gives a range of about 0.0185 to 0.0468.
            double iLowerStrike = swapRate * Math.Exp(-0.5 * varVol - volatility * normalizedPercentile);
            double iUpperStrike = swapRate * Math.Exp(-0.5 * varVol + volatility * normalizedPercentile);

            // Consider the usual point for construction of the log grid (the part that is interpolated)
            // We construct a log grid of NumberStrikes + 1 points and use the last NumberStrikes points as replication points.
            double[] zLog = new double[NumberStrikes + 1];
            zLog[0] = Math.Log(iLowerStrike);
            double deltaZ = (Math.Log(iUpperStrike) - zLog[0]) / NumberStrikes;
            for (int i = 1; i < NumberStrikes + 1; i++)
                zLog[i] = zLog[i - 1] + deltaZ;
            // After this loop zLog holds strikes, not logs: zLog[0] is iLowerStrike and
            // zLog[NumberStrikes] is iUpperStrike.
            for (int i = 0; i < NumberStrikes + 1; i++)
                zLog[i] = Math.Exp(zLog[i]);

            // Calculate strikes for the terminal replication in the flat region
            double sLower = zLog[1];
            // The full replication sum is used between sLower and sUpper. Outside that band the
            // strike is clamped or extended linearly.
            double sUpper = zLog[NumberStrikes - 1];

            // Adjust the swap rate model replication coefficients to the current state of rates
            CalibrateSwapRateModel(fixing, pay, maturity, schedGenerator, swapDiscCurve, swapProjCurve,
                annuity, swapRate);

            caplet = 0.0;

            // So far we figured out the range in which the replication has to take place. Now we
            // have to compute, for each CMS option, the observed strikes at which the options are to be replicated
            // as well as the subsequent linear combination weights.
            if (calculateCaplet)
            {
                bool isCapletTrue = true;
                double[] evalStrikes;
                double[] weights;
                // Weights use the aLSR and bLSR set by CalibrateSwapRateModel, so that call must
                // come first.
                CalculateOptionWeightStrikes(zLog, strike, isCapletTrue, out evalStrikes, out weights);

                // Between sUpper and iUpperStrike only the option at the strike itself is kept,
                // with the last weight.
                if (strike > sUpper && strike < iUpperStrike)
                {
                    caplet = weights.Back() * iModel.SwaptionForwardPrice(cms, valDate, fixing, strike, isCapletTrue);
                }
                else if (strike >= iUpperStrike)
                {
                    // Strikes above the range are priced at iUpperStrike.
                    caplet = weights.Back() * iModel.SwaptionForwardPrice(cms, valDate, fixing, iUpperStrike, isCapletTrue);
                }
                else if (strike < sLower && strike > iLowerStrike)
                {
                    for (int i = 0; i < evalStrikes.Length; i++)
                        caplet += weights[i] * iModel.SwaptionForwardPrice(cms, valDate, fixing, evalStrikes[i], isCapletTrue);
                }
                else if (strike <= iLowerStrike)
                {
                    double firstStrike = iLowerStrike;
                    double firstCaplet = iModel.SwaptionForwardPrice(cms, valDate, fixing, firstStrike, isCapletTrue);
                    // Below the range, the first option is taken at iLowerStrike. The gap
                    // (iLowerStrike - strike) is added at annuity / P(fixing) per unit, as if
                    // exercise were certain.
                    caplet = weights[0] * (firstCaplet + annuity / swapDiscFix * (iLowerStrike - strike));
                    for (int i = 1; i < evalStrikes.Length; i++)
                        caplet += weights[i] * iModel.SwaptionForwardPrice(cms, valDate, fixing, evalStrikes[i], isCapletTrue);
                }
                else
                {
                    for (int i = 0; i < evalStrikes.Length; i++)
                        caplet += weights[i] * iModel.SwaptionForwardPrice(cms, valDate, fixing, evalStrikes[i], isCapletTrue);
                }
                // Rescales by P(fixing) / P(pay). Example: 0.97 / 0.96 is about 1.0104.
                caplet *= swapDiscFix / swapDiscPay;
            }

            floorlet = 0.0;
            if (calculateFloorlet)
            {

                bool capletFalse = false;
                double[] evalStrikes;
                double[] weights;
                CalculateOptionWeightStrikes(zLog, strike, capletFalse, out evalStrikes, out weights);

                // Mirror of the caplet: near the bottom of the range a single option at the
                // strike, and below it the option at iLowerStrike.
                if (strike < sLower && strike > iLowerStrike)
                {
                    floorlet = weights.Back() * iModel.SwaptionForwardPrice(cms, valDate, fixing, strike, capletFalse);
                }
                else if (strike <= iLowerStrike)
                {
                    floorlet = weights.Back() * iModel.SwaptionForwardPrice(cms, valDate, fixing, iLowerStrike, capletFalse);
                }
                else if (strike > sUpper && strike < iUpperStrike)
                {
                    for (int i = 0; i < evalStrikes.Length; i++)
                        floorlet += weights[i] * iModel.SwaptionForwardPrice(cms, valDate, fixing, evalStrikes[i], capletFalse);
                }
                else if (strike >= iUpperStrike)
                {
                    double firstStrike = iUpperStrike;
                    double firstFloorlet = iModel.SwaptionForwardPrice(cms, valDate, fixing, firstStrike, capletFalse);
                    // Above the range, the floorlet at iUpperStrike is taken, plus the gap (strike
                    // - iUpperStrike) at annuity / P(fixing) per unit.
                    floorlet = weights[0] * (firstFloorlet + annuity / swapDiscFix * (strike - iUpperStrike));
                    for (int i = 1; i < evalStrikes.Length; i++)
                        floorlet += weights[i] * iModel.SwaptionForwardPrice(cms, valDate, fixing, evalStrikes[i], capletFalse);
                }
                else
                {
                    for (int i = 0; i < evalStrikes.Length; i++)
                        floorlet += weights[i] * iModel.SwaptionForwardPrice(cms, valDate, fixing, evalStrikes[i], capletFalse);
                }
                floorlet *= swapDiscFix / swapDiscPay;
            }

        }

        /// <summary>
        /// B = (1 - exp(-a*tau)) / a, with its limit tau when a is near zero. Example: a = 0.05,
        /// tau = 10 gives about 7.87.
        /// </summary>
        private double B(double a, Date t, Date T)
        {
            ModelDayCounter dayCounter = new ModelDayCounter();
            double tau = dayCounter.YearFraction(t, T);
            if (Math.Abs(a) < 1.0e-06)
                return tau;
            else
                return (1.0 - Math.Exp(-a * tau)) / a;
        }

        /// <summary>
        /// Sets aLSR and bLSR so that aLSR * swapRate + bLSR equals P(pay) / annuity on today's
        /// curves. Only "LSR" with "Pelsser" or "HullWhite" is accepted; anything else throws.
        /// </summary>
        private void CalibrateSwapRateModel(Date fixing, Date pay, Date maturity, IRSScheduler generator, 
            YieldCurve swapDiscCurve, YieldCurve swapProjCurve, double annuity, double swapRate)
        {
            if (NumeraireRatioModel == "LSR")
            {
                // The replication method used here is to obtain the linear piece of the replication
                // strategy under the hypothesis that the numeraire ratio is simple
                //          numeraire_j = actual factor * (1.0 + alpha * R_q^j) + beta * Sum_{i=q+1}^j(tau_i * P(t_j, T_i))
                // The factor system should be determined such that, by including the rest
                // of the numeric integral, we can enforce today's prices to be exactly
                // matched by the model.

                // Numeraire ratio definition.
                double swapDiscPay = swapDiscCurve.P(pay);
                LegSchedule swapSchedule = generator.Schedule(1, fixing, maturity);
                double[] tau = swapSchedule.Accrual;
                if (LinearType == "Pelsser")
                {
                    // Discount representation under the assumption that deterministic terms are negligible.
                    // alpha * swapRate + beta = Sum_{i}tau_i*P*(t, T_i)/annuity;
                    double totalTau = 0.0;
                    for (int i = 0; i < tau.Length; i++) totalTau += tau[i];
                    // Example: total accrual 5, annuity 4.5, P(pay) = 0.98, swapRate 0.03 gives
                    // bLSR = 0.2 and aLSR about 0.593. A zero swap rate or zero total accrual
                    // divides by zero.
                    bLSR = 1.0 / totalTau;
                    aLSR = (swapDiscPay / annuity - bLSR) / swapRate;
               
                }
                else if (LinearType == "HullWhite")
                {
                    // The conversion of the Hull-White model into the constants
                    // alpha and beta.
                    Date[] accrualStart = swapSchedule.AccrualStart;
                    Date[] payFlt = swapSchedule.Pay;
                    LegSchedule swapFixSchedule = generator.Schedule(2, fixing, maturity);
                    double lambda = MeanReversion;

                    // Numerator of 'alpha'
                    double nAlpha = 0.0;
                    for (int i = 0; i < tau.Length; i++) nAlpha += tau[i] * swapDiscCurve.P(payFlt[i]) * B(lambda, fixing, payFlt[i]);
                    double alphaRatio = nAlpha / annuity;

                    //Denominator of 'beta'
                    double swapDiscFirstAcc = swapDiscCurve.P(accrualStart[0]);
                    Date lastPay = payFlt.Back();
                    double swapDiscLastPay = swapDiscCurve.P(lastPay);
                    // Exotic leg adjustment
                    double[] alpha = FloatLegDecomposer.AdjustmentToFlt(swapDiscCurve, swapProjCurve, swapFixSchedule);
                    Date[] accrualStartFix = swapFixSchedule.AccrualStart;
                    double dNum2Beta = 0.0;
                    for (int i = 0; i < alpha.Length; i++) dNum2Beta += swapDiscCurve.P(accrualStartFix[i]) * alpha[i] * B(lambda, fixing, accrualStartFix[i]);

                    //Full representation under the hypothesis that only the piece-wise constant term is included
                    double aNum = swapDiscPay * (alphaRatio - B(lambda, fixing, pay));
                    double aDen = swapDiscLastPay * B(lambda, fixing, lastPay) - swapDiscFirstAcc * 
                        B(lambda, fixing, accrualStart[0]) + annuity * swapRate * alphaRatio - 
                        dNum2Beta;

                    //HullWhite coefficients
                    aLSR = aNum / aDen;
                    // Deriving bLSR from aLSR keeps the same match with today's swap rate as in
                    // the Pelsser case.
                    bLSR = swapDiscPay / annuity - aLSR * swapRate;
                }
                else
                    throw new Exception("Linear replication type not supported: " + LinearType);
            }
            else
                throw new Exception("Replication model not supported: " + NumeraireRatioModel);
        }

        /// <summary>
        /// Returns the strike followed by grid strikes, ascending above it for caplets and
        /// descending below it for floorlets. There is one weight per returned strike.
        /// </summary>
        private void CalculateOptionWeightStrikes(double[] sGrid, double strike, bool isCaplet, out double[] repStrikes, out double[] weights)
        {
            if (isCaplet) // Caplet case
            {
                // Get the upper strikes from the grid
                int upperBound = Math.Min(sGrid.UpperBound(strike), sGrid.Length - 1);
                // The bound is capped at the last index, so at least the strike itself is
                // returned. Example: NumberStrikes = 4 and a bound of 2 give the strike, grid[2]
                // and grid[3].
                int numRepStrikes = Math.Max(NumberStrikes + 1 - upperBound, 1);
                repStrikes = new double[numRepStrikes];
                repStrikes[0] = strike;
                for (int i = 1; i < numRepStrikes; i++)
                    repStrikes[i] = sGrid[upperBound + i - 1];

                // Evaluation strikes
                double[] evalStrikes = new double[numRepStrikes + 1];
                // Carries one extra grid point so the last weight has an upper neighbour.
                evalStrikes[0] = strike;
                for (int i = 1; i < numRepStrikes + 1; i++)
                    evalStrikes[i] = sGrid[upperBound + i - 1];

                // Weights
                weights = CalculateOptionWeights(evalStrikes);
            }
            else // Floorlet case
            {
                // Get the lower strikes from the grid
                int offset = Math.Max(sGrid.UpperBound(strike) - 1, 0);
                // If the strike is on the grid, offset is not entirely correct. To compute proper limits
                // examine the lines below.
                if (offset > 0 && strike.EqualTo(sGrid[offset], 1e-13))
                    offset--;
                // The returned strikes stop at grid[1]. evalStrikes continues to grid[0] to close
                // the last weight.
                int numRepStrikes = Math.Max(offset + 1, 1);
                repStrikes = new double[numRepStrikes];
                repStrikes[0] = strike;
                for (int i = 1; i < numRepStrikes; i++)
                    repStrikes[i] = sGrid[offset - i + 1];

                // Evaluation strikes
                double[] evalStrikes = new double[numRepStrikes + 1];
                evalStrikes[0] = strike;
                for (int i = 1; i < numRepStrikes + 1; i++)
                    evalStrikes[i] = sGrid[offset - i + 1];

                // Weights
                weights = CalculateOptionWeights(evalStrikes);
            }
        }

        /// <summary>
        /// weights[0] = aLSR * K1 + bLSR and weights[i] = aLSR * (K[i+1] - K[i-1]); for floorlet
        /// strikes, which descend, these differences are negative. Example: aLSR 0.6, bLSR 0.2,
        /// strikes 0.02, 0.025, 0.03 give weights 0.215 and 0.006.
        /// </summary>
        private double[] CalculateOptionWeights(double[] evalStrikes)
        {
            int last = evalStrikes.Length - 1;
            double[] weights = new double[last];
            // See documentation for the derivation of this linear replication strategy.
            for (int i = 0; i < last; i++)
            {
                if (i == 0)
                {
                    weights[0] = aLSR * evalStrikes[1] + bLSR;
                }
                else
                {
                    weights[i] = aLSR * (evalStrikes[i + 1] - evalStrikes[i - 1]);
                }
            }
            return weights;
        }
    }
}
