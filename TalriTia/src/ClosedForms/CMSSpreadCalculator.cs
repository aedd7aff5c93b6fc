using TalriTia.Market;
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;
using TalriTia.Trades;
using TalriTia.Valuation;
using System;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// General purpose calculation for spread cms caplet/floorlet
    /// </summary>
    public class CMSSpreadCalculator
    {
        private CMSCalculator cmsCalculator; // Calculator for CMS caplets


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nStrikes"> Number of strikes </param>
        /// <param name="confidence"> Threshold for maximum and minimum strike </param>
        public CMSSpreadCalculator(int nStrikes,
                                   double confidence,
                                   double meanReversion,
                                   string ratioModel,
                                   string linearType)
        {
            // Forward curves and discount curves are part of indices
            cmsCalculator = new CMSCalculator(nStrikes, confidence, meanReversion,
                ratioModel, linearType);
        }

        /// <summary>
        /// Gives the optionality value of a CMS coupon (caplet or floorlet)
        /// </summary>
        /// <param name="model"> Fitting model</param>
        /// <param name="pricingDate"> Date on which to evaluate the deal</param>
        /// <param name="fixing"> Date on which the CMS index is realised </param>
        /// <param name="pay"> Date on which the loan or option is repaid</param>
        /// <returns> The cost of CMS spread caplet/floorlet </returns>
        public double Option(ISwaptionModel model, Date pricingDate,
                                       Date fixing, Date pay, CMSSpreadIndex spreadIndex,
                                       double strike, bool isCall)
        {
            // Weights within 1e-8 of zero count as zero, and their index is not priced.
            double tol = 1e-8;
            CMSIndex index1 = spreadIndex.CMS1();
            CMSIndex index2 = spreadIndex.CMS2();
            double weight1 = spreadIndex.Coeff1;
            bool isZero1 = weight1.EqualTo(0.0, tol);
            double weight2 = spreadIndex.Coeff2;
            bool isZero2 = weight2.EqualTo(0.0, tol);

            double optionValue;
            // With both weights zero the spread is 0, so the payoff is fixed. A call pays
            // max(-strike, 0) and a put max(strike, 0), with no model call.
            if (isZero1 && isZero2)
                optionValue = isCall ? Math.Max(-strike, 0.0) : Math.Max(strike, 0.0);
            else // at least one cms is required
            {
                if (isZero2) // pure index 1 cms
                {
                    // max(w*S - K, 0) equals |w| times a call on S struck at K/w when w is
                    // positive. A negative weight swaps call and put at K/w, and either
                    // result is scaled by |w|.
                    double strikeCopy = strike / weight1;
                    if (weight1 > tol)
                        optionValue = cmsCalculator.Option(model, pricingDate,
                            fixing, pay, index1, strikeCopy, isCall);
                    else
                        optionValue = cmsCalculator.Option(model, pricingDate,
                            fixing, pay, index1, strikeCopy, !isCall);
                    optionValue *= Math.Abs(weight1);
                }
                else if (isZero1) // pure index 2 cms
                {
                    // Same rescaling as for index 1, using weight2.
                    double strikeCopy = strike / weight2;
                    if (weight2 > tol)
                        optionValue = cmsCalculator.Option(model, pricingDate,
                            fixing, pay, index2, strikeCopy, isCall);
                    else
                        optionValue = cmsCalculator.Option(model, pricingDate,
                            fixing, pay, index2, strikeCopy, !isCall);
                    optionValue *= Math.Abs(weight2);
                }
                else // true spread required
                {
                    // Weights of the same sign are rejected; only opposite signs count as a
                    // spread.
                    if (weight1 * weight2 > 0.0)
                        throw new Exception("CMS spread index is not a spread");
                    YieldCurve inDisc1 = index1.DiscountCurve();
                    YieldCurve inFwd1 = index1.ProjectionCurve();
                    Period term1 = index1.Term();
                    double fwd1 = index1.Forward(fixing);
                    // Each leg uses its convexity-adjusted CMS forward. Each Forward call
                    // recalibrates the shared CMSCalculator and resets the model cache for its own
                    // index.
                    double cfwd1 = cmsCalculator.Forward(model, pricingDate, fixing, index1, fwd1);
                    double vol1 = model.BlackVolatility(pricingDate, fixing, term1, 1.0);

                    YieldCurve inDisc2 = index2.DiscountCurve();
                    YieldCurve inFwd2 = index2.ProjectionCurve();
                    Period term2 = index2.Term();
                    double fwd2 = index2.Forward(fixing);
                    double cfwd2 = cmsCalculator.Forward(model, pricingDate, fixing, index2, fwd2);
                    double vol2 = model.BlackVolatility(pricingDate, fixing, term2, 1.0);
                    var dayCounter = new ModelDayCounter();
                    double t = dayCounter.YearFraction(pricingDate, fixing);
                    // The strike enters as -strike, alongside weight1 and weight2.
                    optionValue = BlackSpread.ForwardOption(t, cfwd1, vol1, cfwd2, vol2,
                       spreadIndex.NumericalCorrelation(), weight1, weight2, -strike, isCall ? 1 : -1, -7.0, 7.0, 64);
                }
            }
            return optionValue;
        }
    }
}
