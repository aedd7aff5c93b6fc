/*
 * Builds two linear legs, each a gearing times one index plus a margin, and picks the smaller or
 * larger of them. Flooring and capping of the chosen value are left to BoundCashFlow.Payoff.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class ChooserCashFlow : BoundCashFlow
    {
        /// <summary>
        /// Needs at least two index values: indexes[0] feeds the first leg and indexes[1] the
        /// second.
        /// </summary>
        public override Double CoreValue(Double[] indexes)
        {
            Double leg1 = g1 * indexes[0] + m1;
            Double leg2 = g2 * indexes[1] + m2;

            // Example: gearing1 1, margin1 0.5 and index 0.02 give 0.02 + 0.005 = 0.025; gearing2
            // 2, margin2 0 and index 0.01 give 0.02. "MIN" returns 0.02 and anything else returns
            // 0.025.
            return isMin ? Math.Min(leg1, leg2) : Math.Max(leg1, leg2);
        }

        public Double NumericalGearing1()
        {
            return g1;
        }
        public Double NumericalMargin1()
        {
            return m1;
        }
        public Double NumericalGearing2()
        {
            return g2;
        }
        public Double NumericalMargin2()
        {
            return m2;
        }
        public Boolean IsMin()
        {
            return isMin;
        }

        #region Properties

        public String MinMax
        {
            get { return bMinMax; }
            set
            {
                bMinMax = value;

                // The comparison is case-insensitive, and any text other than "MIN" selects the
                // maximum.
                isMin = (value.ToUpper() == "MIN");
            }
        }
        public Double Gearing1
        {
            get { return bg1; }
            set
            {
                bg1 = value;
                // Gearings are used as given, while the margins below are percent values divided
                // by 100.
                g1 = value;
            }
        }
        public Double Margin1
        {
            get { return bm1; }
            set
            {
                bm1 = value;
                m1 = value / 100d;
            }
        }
        public Double Gearing2
        {
            get { return bg2; }
            set
            {
                bg2 = value;
                g2 = value;
            }
        }
        public Double Margin2
        {
            get { return bm2; }
            set
            {
                bm2 = value;
                m2 = value / 100d;
            }
        }

        #endregion

        #region Private Data

        private Boolean isMin;
        private String bMinMax;

        private Double g1;
        private Double bg1;
        private Double m1;
        private Double bm1;

        private Double g2;
        private Double bg2;
        private Double m2;
        private Double bm2;

        #endregion
    }
}
