using System;

namespace TalriTia.Risk {
	/// <summary>
	/// Class for EWMA (Exponentially Weighted Moving Average) calculations
	/// </summary>
	public class EWMA {
		/// <summary>
		/// Calculates EWMA with a decay factor of lambda
		/// </summary>
		/// <param name="lambda"></param>
		/// <param name="normalize"></param>
		/// <param name="r2"></param>
		/// <returns></returns>
		public static double Average(double lambda, bool normalize, double[] r2) {
			// The last element is the newest and gets weight 1, the one before it lambda, then
			// lambda^2 and so on; after the loop power equals lambda^count.
			double ewma = 0.0;
			double power = 1.0;

			int count = r2.Length;

			for (int i = 0; i < count; i++) {
				ewma += r2[count - i - 1] * power;
				power *= lambda;
			}

			// Scaling by (1 - lambda) makes the weights sum to 1 - lambda^count; with lambda 0.9
			// and three points that is 0.1 * (1 + 0.9 + 0.81) = 0.271.
			ewma *= 1.0 - lambda;

			if (normalize) {
				// Dividing by 1 - lambda^count makes the weights sum to exactly one, so a short
				// series is not biased low.
				ewma /= 1.0 - power;
			}

			// The result is a volatility: the square root of the weighted mean of squared returns.
			return Math.Sqrt(ewma);
		}

		/// <summary>
		/// Calculates EWMA with a decay factor of lambda with a given mean mu
		/// </summary>
		/// <param name="mu"></param>
		/// <param name="lambda"></param>
		/// <param name="normalize"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static double Average(double mu, double lambda, bool normalize, double[] r) {
			int count = r.Length;
			double[] r2 = new double[count];
			for (int i = 0; i < count; i++) {
				r2[i] = Math.Pow(r[i] - mu, 2.0);
			}
			return Average(lambda, normalize, r2);
		}
	}

	/// <summary>
	/// Class for SMA (Simple Moving Average) calculations
	/// </summary>
	public class SMA {
		/// <summary>
		/// Calculates SMA 
		/// </summary>
		/// <param name="r2"></param>
		/// <returns></returns>
		public static double Average(double[] r2) {
			double sma = 0.0;
			int count = r2.Length;

			for (int i = 0; i < count; i++) {
				sma += r2[count - i - 1];
			}
			// An empty array divides 0.0 by zero, giving NaN.
			sma /= count;

			return Math.Sqrt(sma);
		}

		/// <summary>
		/// Calculates SMA with a given mean mu
		/// </summary>
		/// <param name="mu"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public static double Average(double mu, double[] r) {
			int count = r.Length;

			double[] r2 = new double[count];
			for (int i = 0; i < count; i++) {
				r2[i] = Math.Pow(r[i] - mu, 2.0);
			}
			return Average(r2);
		}
	}
}
