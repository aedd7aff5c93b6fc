/*
 * Values a one-factor model state X as the forward part divided by the annuity part, in both PDE
 * and Monte Carlo form.
 */
using System;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary>
    /// 1F short rate type models
    /// </summary>
    public abstract class ShortRate1FCMS
        : ModelCMS
    {
        public ShortRate1FCMS(Index index, Date fixing_, Date valDate, int stateRank_ = 0)
            : base(index, fixing_, valDate, stateRank_)
        { }

        public override double PDE1FValue(double X)
        {
            double annuity, fwd ;
            PDE1FSwapParts(X, out annuity, out fwd);

            // A zero annuity gives infinity or NaN rather than an exception, since this is double
            // division.
            return fwd/annuity;
        }

        public override double MCValue(double X)
        {
            double annuity, fwd;
            MCSwapParts(X, out annuity, out fwd);
            return fwd/annuity;
        }
    }


}
