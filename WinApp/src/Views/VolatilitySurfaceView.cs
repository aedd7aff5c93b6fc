/*
 * Refreshes the model and sets it from the config database before returning its surface quotes for
 * display.
 */
using TalriTia;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
    public abstract class VolatilitySurfaceView : VolatilityView
    {
        protected override Quote[][] QuotesToDisplay()
        {
            DataBase db = WinDb.ConfigDb;

            RefreshModel();
            model.Set(db, true);

            return ((TalriTia.Market.VolatilitySurface)model).Quotes();
        }
    }
}
