/*
 * Three two-leg swap types differ only in the leg types their FirstLeg and SecondLeg properties
 * hold. Each hands those legs back through the SetLeg1 and SetLeg2 overrides, and all of them
 * share VanillaSwap's lists of accepted model names.
 */
using TalriTia.Market;
using TalriTia.Valuation;

namespace TalriTia.Trades
{
	public class FixFloatSwap : VanillaSwap
	{
		/// <summary>
		/// Returns the property as it was assigned, so it returns null if the caller never set
		/// FirstLeg.
		/// </summary>
		protected override Leg SetLeg1()
		{
			return FirstLeg;
		}

		protected override Leg SetLeg2()
		{
			return SecondLeg;
		}

		public FixLeg FirstLeg { get; set; }
		public FundingLeg SecondLeg { get; set; }
	}

	public class OISwap : VanillaSwap
	{
		protected override Leg SetLeg1()
		{
			return FirstLeg;
		}

		protected override Leg SetLeg2()
		{
			return SecondLeg;
		}

		public FixLeg FirstLeg { get; set; }
		public OILeg SecondLeg { get; set; }
	}

	public class TenorSwap : VanillaSwap
	{
		protected override Leg SetLeg1()
		{
			return FirstLeg;
		}

		protected override Leg SetLeg2()
		{
			return SecondLeg;
		}

		public FundingLeg FirstLeg { get; set; }
		public FundingLeg SecondLeg { get; set; }
	}

	public abstract class VanillaSwap : Swap
	{
		protected override void SetAcceptableMethodsAndModels()
		{
			tradeType = "vanilla swaps";
			MonteCarloModels = new [] { "HullWhite", "CIR" };
			PDEModels = new [] { "HullWhite" };
			AnalyticModels = new [] { "Null" };
		}
	}
}
