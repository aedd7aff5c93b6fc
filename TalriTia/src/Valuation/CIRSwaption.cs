/*
 * Prepares a CIR swaption payoff by building the underlying swap-rate index, fixed at the option
 * date, into the inherited cms field.
 */
using System;
using TalriTia.Trades;
using TalriTia.Processes;

namespace TalriTia.Valuation {
    public class CIRSwaption : ModelSwaption {

        public CIRSwaption (
            BermudanSwaption swaption, Date optionDate, Date valDate, CIR model)
            : base(swaption, optionDate, valDate) {

            CMSIndex index = swaption.Index();
            cms = new CIRCMS(index, optionDate, valDate, model);

        }
    }
}
