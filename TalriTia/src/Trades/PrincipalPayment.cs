/*
 * Plain holder for a principal amount and the currency it is paid in.
 */
using TalriTia.Market.Quotes;
using System;

namespace TalriTia.Trades
{
    public class PrincipalPayment
    {
        #region Properties

        public Double Amount { get; set; }
        public String Currency { get; set; }

        #endregion
    }
}
