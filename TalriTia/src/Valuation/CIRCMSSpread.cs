/*
 * Builds the two CIR swap-rate legs of a spread index with the same fixing, valuation date, model
 * and state rank, and stores them in the inherited cms1 and cms2 fields.
 */
using System;
using TalriTia.Processes;
using TalriTia.Trades;

namespace TalriTia.Valuation {
    public class CIRCMSSpread : ModelCMSSpread {
        public CIRCMSSpread (Index index, 
            Date fixing_, 
            Date valDate, 
            CIR model,
            int stateRank_ = 0) : base(index, fixing_, valDate, stateRank_) {

            CMSSpreadIndex spreadIndex = (CMSSpreadIndex)index;
            cms1 = new CIRCMS(spreadIndex.CMS1(), fixing_, valDate, model, stateRank_);
            cms2 = new CIRCMS(spreadIndex.CMS2(), fixing_, valDate, model, stateRank_);
        }
    }
}
