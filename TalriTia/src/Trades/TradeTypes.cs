/*
 * Timing of a default payment and the contract for trades that expose a cash-flow table.
 */
namespace TalriTia.Trades
{
    public enum DefaultPayment
    {
        OnDefaultDate = 0,
        EndOfPeriod = 1
    }

    public interface IHasCashFlows
    {
        CashFlow[] CashFlowTable { get; set; }
    }
}
