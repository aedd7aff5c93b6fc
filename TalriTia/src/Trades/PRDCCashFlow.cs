/*
 * The coupon rate is a scaled FX performance, cf × index / s0 − cd, bounded by BoundCashFlow's
 * floor and cap.
 */
using System;

namespace TalriTia.Trades
{
    public class PRDCCashFlow : BoundCashFlow
    {
        public override Double CoreValue(Double[] indexes)
        {
            // Example: Cf 10 and Cd 5 become 0.10 and 0.05; with S0 100 and an index of 110 the
            // rate is 0.10 × 1.1 − 0.05 = 0.06.
            return cf * indexes[0] / s0 - cd;
        }

        public Double NumericalS0()
        {
            return s0;
        }

        public Double NumericalCf()
        {
            return cf;
        }

        public Double NumericalCd()
        {
            return cd;
        }

        #region Properties

        public Double S0
        {
            get { return bs0; }
            set
            {
                bs0 = value;
                // Unlike the two rates, the reference level is not scaled, so it must be in the
                // same units as the index.
                s0 = value;
            }
        }
        public Double Cf
        {
            get { return bcf; }
            set
            {
                bcf = value;
                cf = value / 100d;
            }
        }
        public Double Cd
        {
            get { return bcd; }
            set
            {
                bcd = value;
                cd = value / 100d;
            }
        }

        #endregion

        #region Private Data

        private Double s0;
        private Double bs0;
        private Double cf;
        private Double bcf;
        private Double cd;
        private Double bcd;

        #endregion
    }
}
