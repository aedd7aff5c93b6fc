namespace TalriTia.Valuation
{
	using Maths.Interpolations;
	using static ArrayExtension;

	/// <summary>
	/// Where |a| times a power falls below taylorThreshold, implementations replace exponential
	/// ratios by their a → 0 limits.
	/// </summary>
	public abstract class HWVolatility : SRVolatility
	{
		public abstract double MeanReversion(double t);

		public abstract double VarRate(double ts, double te);

		/// <summary>
		/// Bond volatility is B(t, T) times the short-rate volatility at t.
		/// </summary>
		public double VolBond(double t, double T)
		{
			return this.B(t, T) * this.VolRate(t);
		}

		public abstract double B(double t, double T);

		public abstract double E(double t);

		public abstract double Convexity(double t);

		public abstract double IntVolBond(double T1, double T2, double T3);

		public abstract double IntVolBond2(double T1, double T2, double T3);

		public abstract double SigmaTildaInt(double t);

		public abstract double SigmaTildaIntInc(double ts, double te);

		public abstract double IntEm1SigmaTildaInt(double t);

		public abstract double IntE(double ts, double te, int power = 1);

		public double VarBondRatio(double t, double tf, double tp)
		{
			double v = this.B(tf, tp);
			return v * v * VarRate(t, tf);
		}

		// These are the accessors the classes will need or waste a lot of computation time in reconstructing values already computed.

		public abstract double VolRate(double t);

		// These members are protected instead of public because they might have little intuitive sense,
		// On the other hand, these are protected instead of private because derived classes my need to
		// make the distinction between originally coded values and reconstruct a value.

		protected const double taylorThreshold = 1.0e-5;

		/// <summary>
		/// Integral of E^power from the model's origin to t. The public overload covers [ts, te].
		/// </summary>
		protected abstract double IntE(double t, int power = 1);

		public abstract double[] TimeGrid();
	}
}
