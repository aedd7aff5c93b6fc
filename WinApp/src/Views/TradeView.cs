/*
 * Base for trade views: sets the trade factory and category, and routes removal and saving of a
 * trade through TradeFactory and ObjectFactory<Trade>.
 */
using TalriTia;
using TalriTia.Trades;

namespace WinApp.Views
{
    public abstract class TradeView : ObjectView
    {
        public TradeView()
        {
            factory = new TradeViewFactory();
            objectCategory = ObjectCategory.Trades;
            modelType = "trade";
        }

        protected override void RemoveObject(string id)
        {
            ObjectFactory<Trade>.Remove(id);
        }

        protected override void SaveObject(string id)
        {
            // Writes the trade to the config database first, then drops the id from
            // ObjectFactory<Trade>.
            TradeFactory.Create((Trade)model, WinDb.ConfigDb);
            ObjectFactory<Trade>.Remove(id);
        }
    }
}
