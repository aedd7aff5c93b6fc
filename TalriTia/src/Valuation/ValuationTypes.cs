/*
 * Valuation enumerations and the interfaces that models implement for swaption pricing, volatility
 * surfaces, Monte Carlo barriers and parametric volatility.
 */
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    public enum CIRDiscretization
    {
        Exact = 0,
        QuadraticExponential = 1,
        Euler = 2
    }

    public enum GenericModelType
    {
        Diffusion = 0,
        Jump = 1,
        JumpSABR = 2
    }

    public interface ISwaptionModel
    {
        double SwaptionForwardPrice( CMSIndex index, Date valDate, Date expiry, double strike, bool isPayer );
        double BlackVolatility( CMSIndex index, Date valDate, Date expiry, Date maturity, double strike );
        double BlackVolatility( Date valDate, Date expiry, Period tenor, double x );
        /// <summary>
        /// SetCache receives the date, expiry and index that the two WithCache methods do not take.
        /// </summary>
        void SetCache( Date valDate, Date expiry, CMSIndex index );
        double BlackVolatilityWithCache( double x );
        double BlackPriceWithCache( double strike, bool isPayer );
    }

    public interface IVolatilitySurfaceModel
    {
        VolatilitySurface VolatilitySurface();
    }

    /// <summary>
    /// Monte Carlo barrier state: the model drives CalculateBarrier and CashFlowIsIn, and Reset
    /// clears the state.
    /// </summary>
    public interface MCBarrier
    {
        void CalculateBarrier( Model model );
        bool CashFlowIsIn( Model model, double t );
        void Reset();
        double TimeTriggered();
    }

    /// <summary>
    /// Names the SABR-style parameter to optimise on.
    /// </summary>
    public enum OptimizeOn
    {
        Alpha = 0,
        Beta = 1,
        Nu = 2,
        Rho = 3
    }

    public interface ParametricBlackModel
    {
        BlackPillar[] Parameters { get; set; }
    }

    public interface ParametricSkewModel
    {
        SBPillar[] Parameters { get; set; }
    }
}
