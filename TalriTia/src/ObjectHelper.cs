/*
 * Looks up a trade through TradeFactory using the database and returns the id of its discount
 * curve.
 */
using TalriTia.Trades;
using TalriTia.Market;
using TalriTia.Valuation;
using TalriTia.Risk;
using TalriTia.Market.Quotes;

namespace TalriTia
{
    public static class ObjectHelper
    {
        public static string TradeDiscountCurve(string tradeID, DataBase db)
        {
            return TradeFactory.Get(tradeID, db).DiscountCurve().ID;
        }
    }
}
