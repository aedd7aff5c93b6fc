/*
 * Base for plain fixed and floating bonds: it fixes their trade type label and accepted models,
 * while subclasses supply the leg.
 */
using TalriTia.Market;
using TalriTia.Maths;

namespace TalriTia.Trades
{
    public abstract class VanillaBond : Bond
    {
        #region Protected Members

        protected VanillaBond()
            : base()
        {

        }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "vanilla bonds";

            MonteCarloModels = new string[]{"HullWhite", "CIR"};
            PDEModels = new string[]{"HullWhite"};
            // Analytic pricing accepts only the "Null" model.
            AnalyticModels = new string[]{"Null"};
        }

        #endregion
    }
}
