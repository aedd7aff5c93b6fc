
/*
 * Pairs a payment date with a present value held as an untyped object.
 */
namespace TalriTia.Trades
{
    public class CashFlowReport
    {
        #region Properties

        public Date Pay { get; set; }
        public object PV { get; set; }

        #endregion
    }
}
