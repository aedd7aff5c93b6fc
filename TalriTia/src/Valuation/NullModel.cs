/*
 * Model that does nothing on calibration or market data loading; ModelFactory builds it for the
 * stored type name Null.
 */
using TalriTia.Market;

namespace TalriTia.Valuation
{
    public class NullModel : Model
    {
        #region ************************* Methods *************************************
        public override void Calibrate(Date mktDate) { }
        public override void SetMarketData(Date d, DataBase db) { }
        #endregion ************************* Methods *************************************
    }
}
