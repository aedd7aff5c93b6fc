/*
 * Supplies FX conversion factors for Monte Carlo cash flows, either read from the model's FX index
 * on the current path or, when the model returns no index, taken from forwards fixed at
 * construction. One constructor serves a single pay date and pairs with the parameterless
 * Conversion; the other builds one entry per cash flow and pairs with Conversion(idx). The direct
 * flag decides whether the value or its reciprocal is returned.
 */
using System;
using System.Linq;

using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    public class MCFXConverter
    {
        private Model model;
        private ModelIndex[] fxIndexVector;
        private ModelIndex fxIndex;

        private bool useCache;
        private double[] cacheVector;
        private double cache;
        private bool direct;

        public MCFXConverter(Model model_, FXConverter converter, Date pay, Date pricingDate)
        {
            model = model_;
            fxIndex = model.FXIndex(converter, pay, pricingDate, out direct);
            // A null index means the model does not simulate this rate, so the forward for the pay
            // date is stored once and reused on every path.
            useCache = fxIndex == null;
            if (useCache)
            {
                cache = converter.Forward(pay, false);
            }
        }

        public MCFXConverter(Model model_, FXConverter converter, CashFlow[] cashFlows, Date pricingDate)
        {
            model = model_;
            int nCashFlows = cashFlows.Length;
            fxIndexVector = new ModelIndex[nCashFlows];
            for (int i = 0; i < nCashFlows; i++)
            {
                // Each lookup overwrites direct, so the value from the last cash flow applies to
                // all indices.
                fxIndexVector[i] = model.FXIndex(converter, cashFlows[i].Pay, pricingDate, out direct);
            }
            cacheVector = new double[nCashFlows];
            // The cache decision rests on the first cash flow alone and holds for the whole
            // vector; an empty array fails at this read.
            useCache = fxIndexVector[0] == null;
            if (useCache)
            {
                for (int i = 0; i < nCashFlows; i++)
                {
                    cacheVector[i] = converter.Forward(cashFlows[i].Pay, false);
                }
            }
        }

        public double Conversion(int idx)
        {
            double m = useCache ? cacheVector[idx] : model.Index(fxIndexVector[idx]);
            // With m = 1.25 and direct false the factor is 0.8.
            return direct ? m : 1.0 / m;
        }

        public double Conversion()
        {
            double m = useCache ? cache : model.Index(fxIndex);
            return direct ? m : 1.0 / m;
        }
    }
}
