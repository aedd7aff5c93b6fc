/*
 * Keeps a CIR volatility and a pricing method name, which stays "JamshidianMultipleCurve" until
 * SetMethod replaces it.
 */
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation {
    public class CIRSwaptionCube {
        CIRVolatility modelVol;
        string method;

        public CIRSwaptionCube (CIRVolatility modelVol_) {
            modelVol = modelVol_;
            method = "JamshidianMultipleCurve";
        }

        public void SetMethod (string method_) {
            method = method_;
        }
    }
}
