/*
 * Fields are Object-typed and stay null unless a calculator sets them.
 */
using System;

namespace TalriTia.Trades
{
    public class OptionPricingReport : PricingReport
    {
        public Object ForwardRate { get; set; }

        public Object ImpliedVolatility { get; set; }
    }
}
