/*
 * Values a swap rate index under the CIR model from the short-rate state at fixing. The
 * constructor turns every fixed and floating date into affine coefficients, so each bond price
 * seen from the fixing date is exp(A - B*x) for the state x. These arrays are reused for every
 * path. MCSwapParts sums them into the fixed-leg annuity and the floating-leg value. PDE valuation
 * is refused.
 */
using System;
using TalriTia.Market;
using TalriTia.Processes;
using TalriTia.Trades;
using Math = System.Math;

namespace TalriTia.Valuation {
    public class CIRCMS : ShortRate1FCMS {

        //data members
        private double[] annA, annB; //annuity
        private double[] fltDiscA, fltDiscB, fltADiff, fltBDiff; 
        //floats

        public CIRCMS (Index index, Date fixing_, Date valDate, CIR model, int stateRank_ = 0)
            : base(index, fixing_, valDate, stateRank_) {

            CMSIndex underlying = (CMSIndex)index;
            YieldCurve dscCurve = underlying.DiscountCurve();
            YieldCurve prjCurve = underlying.ProjectionCurve();

            CIRVolatility vol = model.Volatility();

            DayCounter dayCounter = new ModelDayCounter();
            double fixP = dscCurve.P(fixing_);
            double tFix = dayCounter.YearFraction(valDate, fixing_);

            annA = new double[nAnnuity];
            annB = new double[nAnnuity];
            for (int i = 0; i < nAnnuity; i++) {
                double tPay = dayCounter.YearFraction(valDate, payFix[i]);
                // The log of the discount curve's forward bond price from fixing to payment, plus
                // ReducedA, gives the constant part of the exponent; B is the loading on the
                // state.
                annA[i] = Math.Log(dscCurve.P(payFix[i]) / fixP) + vol.ReducedA(tFix, tPay);
                annB[i] = vol.B(tFix, tPay);
            }

            fltDiscA = new double[nFlt];
            fltDiscB = new double[nFlt];
            fltADiff = new double[nFlt];
            fltBDiff = new double[nFlt];
            for (int i = 0; i < nFlt; i++) {

                double tPay = dayCounter.YearFraction(valDate, payFlt[i]);
                fltDiscA[i] = Math.Log(dscCurve.P(payFlt[i]) / fixP) + vol.ReducedA(tFix, tPay);
                fltDiscB[i] = vol.B(tFix, tPay);

                double tAccS = dayCounter.YearFraction(valDate, indexAccS[i]);
                double tAccE = dayCounter.YearFraction(valDate, indexAccE[i]);
                // Projection-curve log ratio P(start)/P(end) plus the difference of the CIR terms,
                // so that exp(fltADiff - fltBDiff*x) is the growth factor over the index accrual
                // period.
                fltADiff[i] = Math.Log(prjCurve.P(indexAccS[i]) / prjCurve.P(indexAccE[i]));
                fltADiff[i] += vol.ReducedA(tFix, tAccS) - vol.ReducedA(tFix, tAccE);
                fltBDiff[i] = vol.B(tFix, tAccS) - vol.B(tFix, tAccE);
            }
        }

        ///////////////////////////////////////
        // abstract methods
        public override void PDE1FSwapParts (double X, out double annuity, out double pvFlt) {
            throw new Exception("CMS index not supported for PDE CIR");
        }
        public override void MCSwapParts (double X, out double annuity, out double pvFlt) {
            double rate = X;
            annuity = 0;
            for (int i = 0; i < nAnnuity; i++) {
                // Example: annA=-0.02, annB=0.9, rate=0.03 and annAcc=1 give exp(-0.047), about
                // 0.954, added to the annuity.
                annuity += Math.Exp(annA[i] - annB[i] * rate) * annAcc[i];
            }

            pvFlt = 0;
            for (int i = 0; i < nFlt; i++) {
                double d = Math.Exp(fltDiscA[i] - fltDiscB[i] * rate);
                // The growth factor minus 1 is the simple accrued forward over the period; it is
                // discounted by d and scaled by fltRatioAcc.
                pvFlt += d * (Math.Exp(fltADiff[i] - fltBDiff[i] * rate) - 1) * fltRatioAcc[i];
            }
        }

    }
}
