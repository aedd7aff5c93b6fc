/*
 * Values a weighted spread of two Hull-White swap rates, coeff1*CMS1 + coeff2*CMS2, at one fixing.
 * Both legs are built with the same model and state rank and evaluated at the same state.
 */
using System;
using TalriTia.Trades;

namespace TalriTia.Valuation {
    public class HWCMSSpread : ModelIndex {
        //data members
        private HWCMSIndex cms1, cms2;
        private double coeff1, coeff2;

        public HWCMSSpread (Index index,
            Date fixing_,
            Date valDate,
            HullWhite model,
            int stateRank_ = 0) : base(fixing_, valDate, 0) {

            if (index is CMSSpreadIndex) {
                CMSSpreadIndex spreadIndex = (CMSSpreadIndex)index;
                cms1 = new HWCMSIndex(spreadIndex.CMS1(), fixing_, valDate, model, stateRank_);
                cms2 = new HWCMSIndex(spreadIndex.CMS2(), fixing_, valDate, model, stateRank_);
                coeff1 = spreadIndex.Coeff1;
                coeff2 = spreadIndex.Coeff2;
            } else {
                throw new Exception("Wrong type of index in Hull-White CMS spread index: " + index.Type);
            }
        }

        public override double PDE1FValue (double X) {
            // Example: coeff1=1, coeff2=-1 and legs at 0.030 and 0.020 give 0.010.
            return coeff1 * cms1.PDE1FValue(X) + coeff2 * cms2.PDE1FValue(X);
        }

        public override double MCValue (double X) {
            return coeff1 * cms1.MCValue(X) + coeff2 * cms2.MCValue(X);
        }
    }
}
