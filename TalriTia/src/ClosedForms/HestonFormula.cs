/*
 * Prices Heston options by wrapping a HestonCharacteristic, built from maturity t, parameters p
 * and intPhi, in a CharacteristicOption and asking it for undiscounted forward prices, one strike
 * at a time.
 */
namespace TalriTia.ClosedForms
{
    /// <summary>
    /// Closed-form solution for Heston options.
    /// </summary>
    public class HestonFormula
    {
        /// <summary>
        /// Returns the (driftless) option price.
        /// </summary>
        public static double Price(double t, double fwd, double strike, bool isCall, double[] p,
            double intPhi = 0.0, CharacteristicConfig config = CharacteristicConfig.AccurateQuadrature)
        {
            // Single-strike pricing defaults to AccurateQuadrature but accepts any
            // CharacteristicConfig.
            Characteristic psi = new HestonCharacteristic(t, p, intPhi);
            var option = new CharacteristicOption(psi, config);
            return option.Price(fwd, strike, isCall);
        }

        /// <summary>
        /// Fast version, for calibration only.
        /// </summary>
        public static double[] Prices(double t, double fwd, double[] strikes, bool[] areCalls,
            double[] p, double intPhi = 0.0)
        {
            // One characteristic and FastQuadrature serve every strike; areCalls must be at least
            // as long as strikes.
            Characteristic psi = new HestonCharacteristic(t, p, intPhi);
            var o = new CharacteristicOption(psi, CharacteristicConfig.FastQuadrature);
            return Prices(o, fwd, strikes, areCalls);
        }

        private static double[] Prices(CharacteristicOption option, double forward,
            double[] strikes, bool[] areCalls)
        {
            int n = strikes.Length;
            double[] prices = new double[n];
            for (int i = 0; i < n; i++)
                prices[i] = option.Price(forward, strikes[i], areCalls[i]);
            return prices;
        }
    }
}
