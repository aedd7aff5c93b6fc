/*
 * Futures contract with an integer maturity and an ID, ordered by maturity so contracts sort from
 * earliest to latest.
 */
using System;
namespace TalriTia.Market.Quotes {
    public class FuturesContract : IComparable<FuturesContract>  {
        public Int32 Maturity { get; set; }
        public string ID { get; set; }

        public int CompareTo(FuturesContract otherContract)
        {
            // A null other contract throws here.
            int inputCondition = otherContract.Maturity;
            if (Maturity < inputCondition) {
                return -1;
            } else if (Maturity == inputCondition) {
                return 0;
            } else {
                return 1;
            }
        }
    }
}
