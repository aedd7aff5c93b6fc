/*
 * Prices options from the hybrid Heston characteristic by passing it to CharacteristicOption with
 * accurate quadrature. Characteristic splits the flat parameter vector into an FX factor and, when
 * hybrid is set, two further factors. When no step counts are given, HeuristicRule picks the
 * Riccati step counts.
 */
using System.Collections.Generic;

namespace TalriTia.ClosedForms
{
	public class HybridHestonFormula
	{
		public static double Price(double t, double fwd, double strike, bool isCall, double[] p, bool hybrid)
		{
			CharacteristicOption o = new CharacteristicOption(Characteristic(t, p, hybrid), CharacteristicConfig.AccurateQuadrature);
			return o.Price(fwd, strike, isCall);
		}

		public static double Price(double t, double fwd, double strike, bool isCall, double[] p, bool hybrid, int[] nScheme, int nInt, double low, double up)
		{
			CharacteristicOption o = new CharacteristicOption(Characteristic(t, p, hybrid, nScheme), CharacteristicConfig.AccurateQuadrature);
			return o.Price(fwd, strike, isCall);
		}

		public static double[] Prices(double t, double fwd, double[] strikes, bool[] areCalls, double[] p, bool hybrid)
		{
			return Prices(new CharacteristicOption(Characteristic(t, p, hybrid), CharacteristicConfig.AccurateQuadrature), fwd, strikes, areCalls);
		}

		public static double[] Prices(double t, double fwd, double[] strikes, bool[] areCalls, double[] p, bool hybrid, int[] nScheme, int nInt, double low, double up)
		{
			return Prices(new CharacteristicOption(Characteristic(t, p, hybrid, nScheme), CharacteristicConfig.AccurateQuadrature), fwd, strikes, areCalls);
		}

		/// <summary>
		/// Reuses one characteristic for every strike; areCalls must be at least as long as
		/// strikes.
		/// </summary>
		private static double[] Prices(CharacteristicOption option, double forward, double[] strikes, bool[] areCalls)
		{
			int nK = strikes.Length;
			double[] prices = new double[nK];

			for (int n = 0; n < nK; ++n)
			{
				prices[n] = option.Price(forward, strikes[n], areCalls[n]);
			}

			return prices;
		}

		public static HybridHestonCharacteristic Characteristic(double t, double[] p, bool hybrid)
		{
			return Characteristic(t, p, hybrid, HeuristicRule(t, p));
		}

		private static int[] HeuristicRule(double t, double[] p)
		{
			// Returns three equal counts of 10 + 25 sqrt(t), truncated, plus 1: t = 1 gives 36 and
			// t = 4 gives 61. Only the first count is read when hybrid is false.
			return new int[3].Set((int)(10 + 25 * System.Math.Sqrt(t)) + 1);
		}

		public static HybridHestonCharacteristic Characteristic(double t, double[] p, bool hybrid, int[] nScheme)
		{
			double[] pFX = new double[5];
			double[] pFXDom = new double[8];
			double[] pFXFor = new double[10];

			// p[0..4] always go to the FX factor; with hybrid set, p must hold at least 22
			// entries.
			for (int n = 0; n < 5; ++n)
			{
				pFX[n] = p[n];
			}

			if (hybrid)
			{
				// p[5] is shared by both further factors; this one also takes p[6] and p[8..13].
				pFXDom[0] = p[5];
				pFXDom[1] = p[6];
				pFXDom[2] = p[8];
				pFXDom[3] = p[9];
				pFXDom[4] = p[10];
				pFXDom[5] = p[11];
				pFXDom[6] = p[12];
				pFXDom[7] = p[13];

				// This factor takes p[5], p[14], p[7] and p[15..21].
				pFXFor[0] = p[5];
				pFXFor[1] = p[14];
				pFXFor[2] = p[7];
				pFXFor[3] = p[15];
				pFXFor[4] = p[16];
				pFXFor[5] = p[17];
				pFXFor[6] = p[18];
				pFXFor[7] = p[19];
				pFXFor[8] = p[20];
				pFXFor[9] = p[21];
			}

			var all = new List<HestonConverter>();
			// Both times passed to each converter equal the option maturity t.
			all.Add(new HestonFXConverter(pFX, t, t));
			if (hybrid)
			{
				all.Add(new HestonFXDomConverter(pFXDom, t, t));
				all.Add(new HestonFXForConverter(pFXFor, t, t));
			}

			HestonConverter[] converters = all.ToArray();
			return new HybridHestonCharacteristic(t, converters, nScheme);
		}
	}
}
