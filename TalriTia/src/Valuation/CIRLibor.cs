/*
 * Gives the CIR-model forward rate of a Libor index as a function of the short-rate state at
 * fixing, with the affine bond-ratio coefficients computed once in the constructor.
 */
using System;
using TalriTia.Market;
using TalriTia.Processes;
using TalriTia.Trades;
using Math = System.Math;

namespace TalriTia.Valuation {
    public class CIRLibor : ModelLibor {
        //data members
        private double aDiff, bDiff;

        public CIRLibor (Index index, 
            Date fixing_, 
            Date valDate,
            CIR model,
            int stateRank_ = 0) : base(index, fixing_, valDate, stateRank_) {

            YieldCurve liborCurve = ((LiborIndex)index).ProjectionCurve();
            CIRVolatility vol = model.Volatility();

            DayCounter dayCounter = new ModelDayCounter();
            double fixingT = dayCounter.YearFraction(valDate, fixing);
            double accStartT = dayCounter.YearFraction(valDate, accStart);
            double accEndT = dayCounter.YearFraction(valDate, accEnd);

            double logPFwd = Math.Log(liborCurve.P(accStart) / liborCurve.P(accEnd));
            // exp(aDiff - bDiff*X) is the model ratio P(fix,start)/P(fix,end), anchored to the
            // projection curve's forward ratio.
            aDiff = logPFwd + vol.ReducedA(fixingT, accStartT) - vol.ReducedA(fixingT, accEndT);
            bDiff = vol.B(fixingT, accStartT) - vol.B(fixingT, accEndT);
        }

        ///////////////////////////////////////////////////
        //abstract methods
        public override double PDE1FValue (double X) {
            // Only Monte Carlo valuation is available for this index.
            throw new Exception("PDE not supported for CIR model");
        }

        public override double MCValue (double X) {
            return AffineForward(X);
        }

        ///////////////////////////////////////////////////
        //local methods
        private double AffineForward (double X) {
            // Example: aDiff=0.01, bDiff=0 and accrual=0.5 give (exp(0.01)-1)/0.5, about 0.0201.
            return (Math.Exp(aDiff - bDiff * X) - 1) / accrual;
        }
    }
}
