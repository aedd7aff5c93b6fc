/*
 * Gives the Hull-White forward rate of a Libor index from the short-rate state at fixing. The
 * affine coefficients and the state-to-rate mapping are precomputed in the constructor.
 */
using System;
using TalriTia.Market;
using TalriTia.Trades;
using Math = System.Math;

namespace TalriTia.Valuation {
    public class HWLibor : ModelLibor {
        //data members
        private double E, beta;
        private double aDiff, bDiff;

        public HWLibor (Index index,
            Date fixing_,
            Date valDate,
            HullWhite model,
            int stateRank_ = 0) : base(index, fixing_, valDate, stateRank_) {

            YieldCurve liborCurve = ((LiborIndex)index).ProjectionCurve();
            HWVolatility vol = model.Volatility();

            ModelDayCounter dayCounter = new ModelDayCounter();
            double fixingT = dayCounter.YearFraction(valDate, fixing);
            double accStartT = dayCounter.YearFraction(valDate, accStart);
            double accEndT = dayCounter.YearFraction(valDate, accEnd);

            aDiff = Math.Log(liborCurve.P(accStart) / liborCurve.P(accEnd));
            // Half the difference of the bond-ratio variances to accrual end and to accrual start
            // adjusts the curve's forward ratio.
            aDiff += 0.5 * (vol.VarBondRatio(0, fixingT, accEndT) - vol.VarBondRatio(0, fixingT, accStartT));
            bDiff = vol.B(fixingT, accStartT) - vol.B(fixingT, accEndT);
            E = vol.E(fixingT);
            beta = vol.Convexity(fixingT);
        }

        ///////////////////////////////////////////////////
        //abstract methods
        public override double PDE1FValue (double X) {
            // PDE states are mapped to a rate as convexity plus X/E before the affine formula;
            // Monte Carlo states are already rates.
            double rate = beta + X / E;
            return MCForward(rate);
        }

        public override double MCValue (double X) {
            return MCForward(X);
        }

        ///////////////////////////////////////////////////
        //local methods
        private double MCForward (double X) {
            // The forward is the model ratio P(fix,start)/P(fix,end) minus 1, divided by the
            // accrual; for example, ratio 1.01 and accrual 0.5 give 0.02.
            return (Math.Exp(aDiff - bDiff * X) - 1) / accrual;
        }
    }
}
