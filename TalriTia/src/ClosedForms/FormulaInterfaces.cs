/*
 * Contracts for closed-form price and volatility formulas that take model parameters as a plain
 * array.
 */
namespace TalriTia.ClosedForms
{
    public interface IPriceFormula
    {
        double Price( double fwd, double strike, double t, bool isCall, double[] p );
    }

    public interface IVolatilityFormula
    {
        double Volatility( double t, double x, double fwd, double[] p );
    }
}
