using System;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Integration;

namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Values max(w * (c1 * S1 + c2 * S2 + strike), 0) on two lognormal forwards, undiscounted.
    /// With both weights zero this reduces to max(w * strike, 0).
    /// </summary>
    public class BlackSpread
    {

        // There are two cases. If c1 and c2 have the same sign, only simple configurations are supported and they are priced directly. Otherwise, the spread is
        // normalised to a positive c1 and a negative c2 (signs are inverted when c1 < 0 and c2 > 0) and a double integral is computed.
        // Note that w = 1 for a Call, w = -1 for a Put.

        public static double ForwardOption(double expiry, double fwd1, double vol1, double fwd2, double vol2, double rho, double c1, double c2, double strike,
                                           int w, double minusInfinity = -7.0, double plusInfinity = 7.0, int nPoints = 64)
        {

            // Tolerance for every zero and sign test on c1, c2 and strike below.
            double eps = 1.0e-8;
            if (w != 1 && w != -1)
            {
                throw new Exception("Invalid payoff in Black spread option");
            }

            bool c1zero = DoubleExtension.EqualTo(c1, 0.0, eps);
            bool c2zero = DoubleExtension.EqualTo(c2, 0.0, eps);

            Integrator integ;
            double integralValue;

            double lowerIntegralLimit;
            double upperIntegralLimit;

            // True only when c1 * c2 exceeds eps, so both weights are nonzero and share a sign.
            bool opposite_signs = (c1*c2 > eps);

            if (opposite_signs == true)
            {

                // Parameters of the Black spread option belong to a relatively simple case which can be computed without a double integral.

                string err = "Spread/trade configuration not supported";

                // Here c2 has the sign of c1. With both weights positive, strike >= 0 and
                // nonnegative forwards, the payoff argument is never negative. The call is then
                // just its forward and the put is worthless.
                if (c1 > eps && strike > -eps)
                {
                    if (w == 1)
                    {
                        return c1 * fwd1 + c2 * fwd2 + strike;
                    }
                    else // Must be a put because of existing checks
                    {
                        return 0.0;
                    }
                }
                else if (c1 < -eps && strike < eps)
                {
                    if (w == 1)
                    {
                        return 0.0;
                    }
                    else // Must be a put because of existing checks
                    {
                        return -c1 * fwd1 - c2 * fwd2 - strike;
                    }
                }
                else // Not recognised this spread/payoff configuration.
                {
                    // Like-signed weights that fall outside the two patterns above, such as both
                    // positive with a negative strike, are rejected.
                    throw new Exception(err);
                }
            }

            // Double split cases. Still considered a special case.
            if (c1zero == true && c2zero == true)
            {
                // Both weights are zero, so the payoff is a constant.
                return Math.Max(w * strike, 0.0);
            }

            // Only asset 2 remains. Payoff max(w * (c2 * S2 + strike), 0) is a single-asset call
            // or put on |c2| * fwd2 with strike |strike|, or a forward or zero when the strike
            // sign makes exercise certain or impossible.
            if (c1zero == true)
            {
                if (w == 1 && c2 > eps)
                {
                    if (strike > -eps)
                    {
                        return c2 * fwd2 + strike;
                    }
                    else
                    {
                        return BlackFormula.Price(c2*fwd2, -strike, vol2 * Math.Sqrt(expiry), true);
                    }
                }
                else if (w == 1 && c2 < -eps)
                {
                    if (strike < eps)
                    {
                        return 0.0;
                    }
                    else
                    {
                        return BlackFormula.Price(-c2 * fwd2, strike, vol2 * Math.Sqrt(expiry), false);
                    }
                }
                else if (w == -1 && c2 > eps)
                {
                    if (strike > -eps)
                    {
                        return 0.0;
                    }
                    else
                    {
                        return BlackFormula.Price(c2 * fwd2, -strike, vol2 * Math.Sqrt(expiry), false);
                    }
                }
                else // This must be a Put because all other cases have been covered. Note that c2 != 0
                {
                    if (strike < eps)
                    {
                        return -c2 * fwd2 - strike;
                    }
                    else
                    {
                        return BlackFormula.Price(-c2 * fwd2, strike, vol2 * Math.Sqrt(expiry), true);
                    }
                }
            }
            else if (c2zero == true)
            {
                // Mirror of the c1 == 0 block, with asset 1 alone.
                if (w == 1 && c1 > eps)
                {
                    if (strike > -eps)
                    {
                        return c1 * fwd1 + strike;
                    }
                    else
                    {
                        return BlackFormula.Price(c1 * fwd1, -strike, vol1 * Math.Sqrt(expiry), true);
                    }
                }
                else if (w == 1 && c1 < -eps)
                {
                    if (strike < eps)
                    {
                        return 0.0;
                    }
                    else
                    {
                        return BlackFormula.Price(-c1 * fwd1, strike, vol1 * Math.Sqrt(expiry), false);
                    }
                }
                else if (w == -1 && c1 > eps)
                {
                    if (strike > -eps)
                    {
                        return 0.0;
                    }
                    else
                    {
                        return BlackFormula.Price(c1 * fwd1, -strike, vol1 * Math.Sqrt(expiry), false);
                    }
                }
                else // This must be a Put because all other cases have been covered. Note that c1 != 0
                {
                    if (strike < eps)
                    {
                        return -c1 * fwd1 - strike;
                    }
                    else
                    {
                        return BlackFormula.Price(-c1 * fwd1, strike, vol1 * Math.Sqrt(expiry), true);
                    }
                }
            }
            else if (c1 < -eps && c2 > eps)
            {
                // Negating c1, c2, strike and w leaves max(w * (...), 0) unchanged and gives c1 >
                // 0 and c2 < 0. The recursive call then goes straight to the integral, so it
                // recurses only once.
                return BlackSpread.ForwardOption(expiry, fwd1, vol1, fwd2, vol2, rho, -c1, -c2, -strike, -w, minusInfinity, plusInfinity, nPoints);
            }

            // We have reduced to a positive c1 and negative c2. The integral is the general case.

            fwd1 *= c1;
            // From here on fwd1 means c1 * F1 and fwd2 means |c2| * F2. The payoff is max(w * (X1
            // - X2 + strike), 0) with X1 and X2 lognormal.
            fwd2 *= -c2;

            // Quadrature runs over the standard normal driver of X1, truncated to [minusInfinity,
            // plusInfinity] (default +/-7).
            integ = new GaussLegendre(nPoints);

            // Strike > 0.0
            if (strike > eps)
            {
                // A positive strike keeps X1 + strike positive everywhere, so the whole range is
                // used.
                lowerIntegralLimit = minusInfinity;
                upperIntegralLimit = plusInfinity;
            }
            // Strike < 0.0
            else if (strike < -eps)
            {
                // Lower limit of the y integral cuts off values of y for which the integrand is negative.

                double stdDev = vol1 * Math.Sqrt(expiry);
                double stdDevExp = fwd1 * Math.Exp(-0.5 * Math.Pow(stdDev, 2.0));
                // X1 + strike > 0 exactly when y exceeds this value. Example: fwd1 = 100, stdDev =
                // 0.2 gives stdDevExp = 98.02, and strike = -98.02 gives a limit of 0.
                lowerIntegralLimit = Math.Log(-strike / stdDevExp) / stdDev;
                upperIntegralLimit = plusInfinity;

                // If the cut lies above plusInfinity, the interval collapses to zero width.
                lowerIntegralLimit = Math.Min(lowerIntegralLimit, upperIntegralLimit);
            }
            else
            {
                // A strike within eps of zero is set to exactly zero so the integrand sees no tiny
                // residual.
                strike = 0.0;
                lowerIntegralLimit = minusInfinity;
                upperIntegralLimit = plusInfinity;
            }

            // For each x the expectation over asset 2 is in closed form, leaving a one-dimensional
            // integral.
            var commonIntegrand = new CommonIntegrand(expiry, fwd1, vol1, fwd2, vol2, rho, strike, w);

            // We have a division by sqrt(2pi) to convert the double integrals into integrals of standard normal variables for use with numerical quadrature.
            integralValue = integ.Integrate(commonIntegrand, lowerIntegralLimit, upperIntegralLimit) / Maths.Constant.C_SQRT2PI;

            double extraDblIntegral;

            // Calls get no contribution where X1 + strike <= 0, because X1 - X2 + strike is then
            // negative.
            if (w == 1)
            {
                extraDblIntegral = 0.0;
            }
            else
            {
                // With strike >= 0, X1 + strike never becomes negative, so there is no extra
                // region.
                if (strike > -eps)
                {
                    extraDblIntegral = 0.0;
                }
                else
                {
                    // Where X1 + strike <= 0 a put is always exercised, so its value there is the
                    // forward of X2 - X1 - strike.
                    var extraIntegrand = new ExtraIntegrand(expiry, fwd1, vol1, fwd2, vol2, rho, strike, w);
                    // Upper bound cuts out the region where Exp (y) - strike < 0
                    double stdDev = vol1 * Math.Sqrt(expiry);
                    double stdDevExp = fwd1 * Math.Exp(-0.5 * Math.Pow(stdDev, 2.0));
                    lowerIntegralLimit = minusInfinity;
                    // The same cut point as the lower limit of the common integral, so the two
                    // pieces join without overlap.
                    upperIntegralLimit = Math.Log(-strike / stdDevExp) / stdDev;

                    // If the 'x' integral gets cut out completely by the upper y-boundary, then the resulting value of the integral should be zero.
                    if (lowerIntegralLimit > upperIntegralLimit)
                    {
                        // The whole exercise-certain region lies below the truncation, so it
                        // contributes nothing.
                        extraDblIntegral = 0.0;
                    }
                    else
                    {
                        extraDblIntegral = integ.Integrate(extraIntegrand, lowerIntegralLimit, upperIntegralLimit) / Maths.Constant.C_SQRT2PI;
                    }
                }
            }

            // The extra integral is already signed for a put, so only the common integral takes
            // the factor w.
            return w * integralValue + extraDblIntegral;
        }

        /// <summary>
        /// Same as ForwardOption, but the integration limits come from the inverse normal
        /// cumulative function of lwPercent and upPercent. For example, 0.001 and 0.999 give about
        /// -3.09 and 3.09.
        /// </summary>
        public static double ForwardOptionByPercentiles(double expiry, double fwd1, double vol1, double fwd2, double vol2, 
                                                         double rho, double c1, double c2, double strike, int w, double lwPercent, double upPercent, int nPoints = 64)
        {
            double minusInfinity = NormalFunction.CumulativeInverse(lwPercent);
            double plusInfinity = NormalFunction.CumulativeInverse(upPercent);

            return BlackSpread.ForwardOption(expiry, fwd1, vol1, fwd2, vol2, rho, c1, c2, strike, w, minusInfinity, plusInfinity, nPoints);
        }
    }

    /// <summary>
    /// Integrand in x, the standard normal driver of asset 1. Given x, asset 2 is lognormal with
    /// log shift rho * stDev2 * x and residual deviation stDev2 * sqrt(1 - rho^2).
    /// </summary>
    class CommonIntegrand : Maths.Functions.Function
    {
        private double fwd1;
        private double vol1;
        private double fwd2;
        private double vol2;
        private double rho;
        private double expiry;
        private double strike;
        private int w;

        // Intermediate variables that have a fixed value independently of the coordinates x, y.
        private double exp1;
        private double exp2;
        private double stDev1;
        private double stDev2;
        private double rw;

        public CommonIntegrand(double expiry_, double fwd1_, double vol1_, double fwd2_, double vol2_, double rho_, double strike_, int w_)
        {
            expiry = expiry_;
            fwd1 = fwd1_;
            vol1 = vol1_;
            fwd2 = fwd2_;
            vol2 = vol2_;
            rho = rho_;
            strike = strike_;
            w = w_;

            stDev1 = vol1 * Math.Sqrt(expiry);
            stDev2 = vol2 * Math.Sqrt(expiry);
            // exp1 * exp(stDev1 * x) has mean fwd1 over standard normal x.
            exp1 = fwd1 * Math.Exp(-0.5 * Math.Pow(stDev1, 2.0));
            exp2 = fwd2 * Math.Exp(-0.5 * Math.Pow(stDev2, 2.0));
            this.rw = w;
        }
        public override double Value(double x)
        {
            // Must be positive for the log below. When strike is negative, ForwardOption's lower
            // limit keeps it so.
            double spreadExp = strike + exp1*Math.Exp(stDev1*x);

            double NormCcorr = Math.Sqrt(1.0 - Math.Pow(rho, 2));
            double corrStDev2 = stDev2 * rho;
            double NormCcorrStDev2 = stDev2 * NormCcorr;

            double firstTerm = spreadExp;
            double dmin1 = (Math.Log(exp2 / spreadExp) + corrStDev2 * x) / NormCcorrStDev2;
            double cumDMin1 = firstTerm * NormalFunction.Cumulative(-rw * dmin1);

            // Conditional mean of asset 2 given x.
            double secondTerm = exp2 * Math.Exp(corrStDev2 * x + 0.5 * Math.Pow(NormCcorrStDev2, 2.0));
            double dMin2 = dmin1 + NormCcorrStDev2;
            double cumDMin2 = secondTerm * NormalFunction.Cumulative(-rw * dMin2);

            // For w = 1 this is E[max(spreadExp - X2, 0) | x]. For w = -1 it is the negated
            // conditional put, and the caller multiplies by w.
            double intermediateSum = cumDMin1 - cumDMin2;

            // Multiplied by the normal kernel without 1/sqrt(2 pi); the caller divides by
            // C_SQRT2PI.
            double integrand = Math.Exp(-0.5 * Math.Pow(x, 2.0)) * intermediateSum;

            return integrand;
        }
    }

    /// <summary>
    /// Integrand for the region where X1 + strike &lt;= 0. There X2 &gt; 0 &gt; spreadExp, so the
    /// put is always exercised and no normal probability is needed.
    /// </summary>
    class ExtraIntegrand : Maths.Functions.Function
    {
        private double fwd1;
        private double vol1;
        private double fwd2;
        private double vol2;
        private double rho;
        private double expiry;
        private double strike;
        private int w;

        // Intermediate variables that have a fixed value independently of the coordinates x, y.
        private double exp1;
        private double exp2;
        private double stDev1;
        private double stDev2;
        private double rw;

        public ExtraIntegrand(double expiry_, double fwd1_, double vol1_, double fwd2_, double vol2_, double rho_, double strike_, int w_)
        {
            expiry = expiry_;
            fwd1 = fwd1_;
            vol1 = vol1_;
            fwd2 = fwd2_;
            vol2 = vol2_;
            rho = rho_;
            strike = strike_;
            w = w_;

            stDev1 = vol1 * Math.Sqrt(expiry);
            stDev2 = vol2 * Math.Sqrt(expiry);
            exp1 = fwd1 * Math.Exp(-0.5 * Math.Pow(stDev1, 2.0));
            exp2 = fwd2 * Math.Exp(-0.5 * Math.Pow(stDev2, 2.0));
            this.rw = w;
        }
        public override double Value(double x)
        {
            double spreadExp = strike + exp1 * Math.Exp(stDev1 * x);

            double NormCcorr = Math.Sqrt(1.0 - Math.Pow(rho, 2));
            double corrStDev2 = stDev2 * rho;
            double NormCcorrStDev2 = stDev2 * NormCcorr;

            double firstTerm = spreadExp;
            double secondTerm = exp2 * Math.Exp(corrStDev2 * x + 0.5 * Math.Pow(NormCcorrStDev2, 2.0));
            double dmin1 = (Math.Log(exp2 / spreadExp) + corrStDev2 * x) / NormCcorrStDev2 + NormCcorrStDev2;
            double cum = NormalFunction.Cumulative(-rw * dmin1);        // Given but not used to avoid overflow

            // Conditional forward of X2 - (X1 + strike).
            double intermediateSum = secondTerm - firstTerm;

            double integrand = Math.Exp(-0.5 * Math.Pow(x, 2.0)) * intermediateSum;

            return integrand;
        }
    }
}
