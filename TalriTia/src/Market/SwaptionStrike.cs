/*
 * A plain data holder for a swaption strike, with an identifier, a type label and a numeric value.
 */
using System;
using TalriTia.Market.Quotes;

namespace TalriTia.Market
{
    public class SwaptionStrike
    {
        public string ID { get; set; }
        public string Type { get; set; }
        public double Value { get; set; }
    }
}
