/*
 * Models dividends as a fixed cash shift: every spot value is reduced by the same capitalized
 * dividend amount at time t, which comes from the base class.
 */
using TalriTia.Market.Quotes;

namespace TalriTia.Market
{    
    public class ZSpotDividend : Dividend
    {
        public ZSpotDividend(DividendFlow[] divFlow, double repo_) : base(divFlow, repo_)
        {}

        public override void ScaleSpot(ref double[] S, double t)
        {
            double defunded = Capitalize(t);
            for (int i = 0; i < S.Length; ++i)
            {
                S[i] -= defunded;
            }
        }
    }
}
