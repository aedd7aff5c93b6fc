/*
 * Values a swap rate index under Hull-White from the short-rate state at fixing. For each fixed
 * and floating date, the constructor precomputes log-affine bond-price coefficients anchored to
 * the discount and projection curves, with half the bond-ratio variance as convexity. It also
 * stores E and the convexity at fixing. MCSwapParts turns a rate into an annuity and a
 * floating-leg value, and MCValue divides them into the swap rate. PDE1FSwapParts first maps the
 * PDE state to a rate as convexity plus X/E.
 */
using System;
using TalriTia.Market;
using TalriTia.Trades;
using Math = System.Math;

namespace TalriTia.Valuation {
    public class HWCMSIndex : ShortRate1FCMS {

        //data members
        private double E, beta;
        private double[] annA, annB; //annuity
        private double[] fltDiscA, fltDiscB, fltADiff, fltBDiff;
        //floats

        public HWCMSIndex (Index index, Date fixing_, Date valDate, HullWhite model, int stateRank_ = 0)
            : base(index, fixing_, valDate, stateRank_) {

            if (!(index is CMSIndex))
                throw new Exception("Wrong type of index in Hull-White CMS index: " + index.Type);

            CMSIndex underlying = (CMSIndex)index;
            YieldCurve dscCurve = underlying.DiscountCurve();
            YieldCurve prjCurve = underlying.ProjectionCurve();

            HWVolatility vol = model.Volatility();

            DayCounter dayCounter = new ModelDayCounter();
            double fixP = dscCurve.P(fixing_);
            double tFix = dayCounter.YearFraction(valDate, fixing_);

            annA = new double[nAnnuity];
            annB = new double[nAnnuity];
            for (int i = 0; i < nAnnuity; i++) {
                double tPay = dayCounter.YearFraction(valDate, payFix[i]);
                // Log forward discount from fixing to payment, minus half the bond-ratio variance
                // from 0 to fixing.
                annA[i] = Math.Log(dscCurve.P(payFix[i]) / fixP) - 0.5 * vol.VarBondRatio(0, tFix, tPay);
                annB[i] = vol.B(tFix, tPay);
            }

            fltDiscA = new double[nFlt];
            fltDiscB = new double[nFlt];
            fltADiff = new double[nFlt];
            fltBDiff = new double[nFlt];
            for (int i = 0; i < nFlt; i++) {

                double tPay = dayCounter.YearFraction(valDate, payFlt[i]);
                fltDiscA[i] = Math.Log(dscCurve.P(payFlt[i]) / fixP) - 0.5 * vol.VarBondRatio(0, tFix, tPay);
                fltDiscB[i] = vol.B(tFix, tPay);

                double tAccS = dayCounter.YearFraction(valDate, indexAccS[i]);
                double tAccE = dayCounter.YearFraction(valDate, indexAccE[i]);
                fltADiff[i] = Math.Log(prjCurve.P(indexAccS[i]) / prjCurve.P(indexAccE[i]));
                // The variance terms enter with opposite signs: plus half at accrual end, minus
                // half at accrual start.
                fltADiff[i] += 0.5 * (vol.VarBondRatio(0, tFix, tAccE) - vol.VarBondRatio(0, tFix, tAccS));
                fltBDiff[i] = vol.B(tFix, tAccS) - vol.B(tFix, tAccE);
            }

            // E and beta at fixing are used only by the PDE path to turn its state into a rate.
            E = vol.E(tFix);
            beta = vol.Convexity(tFix);
        }

        ///////////////////////////////////////
        // abstract methods
        public override void PDE1FSwapParts (double X, out double annuity, out double pvFlt) {
            // Example: beta=0.02, E=50 and X=0.5 give rate 0.02 + 0.01 = 0.03.
            double rate = beta + X / E;
            MCSwapParts(rate, out annuity, out pvFlt);
        }

        public override double MCValue (double X) {
            double annuity, pvFlt;
            MCSwapParts(X, out annuity, out pvFlt);
            // The swap rate is the floating-leg value per unit of annuity.
            return pvFlt / annuity;
        }

        public override void MCSwapParts (double X, out double annuity, out double pvFlt) {
            double rate = X;
            annuity = 0;
            for (int i = 0; i < nAnnuity; i++) {
                annuity += Math.Exp(annA[i] - annB[i] * rate) * annAcc[i];
            }

            pvFlt = 0;
            for (int i = 0; i < nFlt; i++) {
                double d = Math.Exp(fltDiscA[i] - fltDiscB[i] * rate);
                pvFlt += d * (Math.Exp(fltADiff[i] - fltBDiff[i] * rate) - 1) * fltRatioAcc[i];
            }
        }

    }
}
