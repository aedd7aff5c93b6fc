/*
 * Hull-White payoff of a swaption exercised into its underlying swap: the notional times the
 * positive part of w*(floating value - strike*annuity). The annuity and floating value come from
 * an HWCMSIndex fixed at the option date.
 */
using System;
using TalriTia.Trades;
using Math = System.Math;

namespace TalriTia.Valuation {
    public class HWSwaption : ModelPayoff {
        //data members
        private double notional, strike, w;
        private HWCMSIndex cms;

        public HWSwaption (
            BermudanSwaption swaption, Date optionDate, Date valDate, HullWhite model) {
            notional = swaption.Notional;
            strike = swaption.Strike / 100;
            // "Receiver" gives w=-1; any other option type is priced as a payer.
            w = swaption.OptionType == "Receiver" ? -1 : 1;

            CMSIndex index = swaption.Index();
            cms = new HWCMSIndex(index, optionDate, valDate, model);
        }

        public override double PDE1FPayoff (double X) {
            double annuity, pvFlt;
            cms.PDE1FSwapParts(X, out annuity, out pvFlt);
            // Example: strike 2 becomes 0.02. With annuity 4.5, pvFlt 0.1 and notional 1,000,000,
            // a payer pays 10,000 and a receiver pays 0.
            return notional * Math.Max(w * (pvFlt - strike * annuity), 0);
        }

        public override double MCPayoff (double X) {
            double annuity, pvFlt;
            cms.MCSwapParts(X, out annuity, out pvFlt);
            return notional * Math.Max(w * (pvFlt - strike * annuity), 0);
        }

        public override double MCCoupon (double X) {
            throw new Exception("Coupon is not defined for swaption payoff");
        }

        public override double MCCoupon (double[] X) {
            throw new Exception("Coupon is not defined for swaption payoff");
        }
    }
}
