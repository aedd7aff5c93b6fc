/*
 * Combines two leg pricing reports into one swap report. It gives the total PV, net and per-leg
 * totals for the underlying and exotic parts, both legs' cash flows, and the later maturity or
 * larger time or probability of the two legs. A combined figure whose two leg inputs are not both
 * numbers, or both dates, becomes the text "N/A".
 */
using TalriTia.Market;
using TalriTia.Valuation;

namespace TalriTia.Trades
{
	public class SwapPricingReport : PricingReport
	{
		/// <summary>
		/// Creates totals slots with index 0 for net and 1 and 2 for the legs, named but without
		/// values.
		/// </summary>
		public SwapPricingReport()
		{
			UnderlyingTotals = new TotalPV[3];
			UnderlyingTotals[0] = new TotalPV {Name = "Net"};
			UnderlyingTotals[1] = new TotalPV {Name = "Leg1"};
			UnderlyingTotals[2] = new TotalPV {Name = "Leg2"};

			ExoticTotals = new TotalPV[3];
			ExoticTotals[0] = new TotalPV {Name = "Net"};
			ExoticTotals[1] = new TotalPV {Name = "Leg1"};
			ExoticTotals[2] = new TotalPV {Name = "Leg2"};
		}

		public SwapPricingReport(Date pricingDate, Date settlDate, string ccy, LegPricingReport leg1Report, LegPricingReport leg2Report, bool calculateAll)
		{
			// These unboxing casts need both leg PVs to hold doubles, even when calculateAll is
			// false; otherwise an InvalidCastException is thrown.
			PV = (double)leg1Report.PV + (double)leg2Report.PV;
			Currency = ccy;
			PricingDate = pricingDate;
			SettlementDate = settlDate;

			// Without calculateAll, only PV, currency and dates are filled. Totals, cash flows and
			// maturities keep their default null.
			if (!calculateAll) { return; }

			UnderlyingTotals = new TotalPV[3];
			// Leg slots take each leg report's totals and rename them. The net slot is then built
			// from both legs.
			UnderlyingTotals[1] = leg1Report.UnderlyingTotals;
			UnderlyingTotals[1].Name = "Leg1";
			UnderlyingTotals[2] = leg2Report.UnderlyingTotals;
			UnderlyingTotals[2].Name = "Leg2";
			UnderlyingTotals[0] = new TotalPV {Name = "Net"};

			// A net component is a sum only when both legs hold doubles, e.g. 100.0 and −40.0 give
			// 60.0. If either leg holds "N/A" or null, the net is "N/A".
			if (leg1Report.UnderlyingTotals.Dirty is double &&
				leg2Report.UnderlyingTotals.Dirty is double)
			{
				UnderlyingTotals[0].Dirty = (double)leg1Report.UnderlyingTotals.Dirty + (double)leg2Report.UnderlyingTotals.Dirty;
			}
			else
			{
				UnderlyingTotals[0].Dirty = "N/A";
			}

			if (leg1Report.UnderlyingTotals.Clean is double &&
				leg2Report.UnderlyingTotals.Clean is double)
			{
				UnderlyingTotals[0].Clean = (double)leg1Report.UnderlyingTotals.Clean + (double)leg2Report.UnderlyingTotals.Clean;
			}
			else
			{
				UnderlyingTotals[0].Clean = "N/A";
			}

			if (leg1Report.UnderlyingTotals.Accrued is double &&
				leg2Report.UnderlyingTotals.Accrued is double)
			{
				UnderlyingTotals[0].Accrued = (double)leg1Report.UnderlyingTotals.Accrued + (double)leg2Report.UnderlyingTotals.Accrued;
			}
			else
			{
				UnderlyingTotals[0].Accrued = "N/A";
			}

			ExoticTotals = new TotalPV[3];
			ExoticTotals[1] = leg1Report.ExoticTotals;
			ExoticTotals[1].Name = "Leg1";
			ExoticTotals[2] = leg2Report.ExoticTotals;
			ExoticTotals[2].Name = "Leg2";
			ExoticTotals[0] = new TotalPV { Name = "Net" };

			if (leg1Report.ExoticTotals.Dirty is double &&
				leg2Report.ExoticTotals.Dirty is double)
			{
				ExoticTotals[0].Dirty = (double)leg1Report.ExoticTotals.Dirty + (double)leg2Report.ExoticTotals.Dirty;
			}
			else
			{
				ExoticTotals[0].Dirty = "N/A";
			}

			if (leg1Report.ExoticTotals.Clean is double &&
				leg2Report.ExoticTotals.Clean is double)
			{
				ExoticTotals[0].Clean = (double)leg1Report.ExoticTotals.Clean + (double)leg2Report.ExoticTotals.Clean;
			}
			else
			{
				ExoticTotals[0].Clean = "N/A";
			}

			if (leg1Report.ExoticTotals.Accrued is double &&
				leg2Report.ExoticTotals.Accrued is double)
			{
				ExoticTotals[0].Accrued = (double)leg1Report.ExoticTotals.Accrued + (double)leg2Report.ExoticTotals.Accrued;
			}
			else
			{
				ExoticTotals[0].Accrued = "N/A";
			}

			// Cash-flow arrays are taken from the leg reports as they are, not rebuilt.
			UnderlyingLeg1CashFlows = leg1Report.UnderlyingCashFlows;
			UnderlyingLeg2CashFlows = leg2Report.UnderlyingCashFlows;

			ExoticLeg1CashFlows = leg1Report.ExoticCashFlows;
			ExoticLeg2CashFlows = leg2Report.ExoticCashFlows;

			// Swap maturity is the later of the two leg maturities. Time to maturity, expected
			// maturity, its time and early redemption probability likewise take the larger leg
			// value.
			if (leg1Report.Maturity is Date && leg2Report.Maturity is Date)
			{
				Maturity = (Date)leg1Report.Maturity > (Date)leg2Report.Maturity ? (Date)leg1Report.Maturity : (Date)leg2Report.Maturity;
			}
			else
			{
				Maturity = "N/A";
			}

			if (leg1Report.TimeToMaturity is double && leg2Report.TimeToMaturity is double)
			{
				TimeToMaturity = (double)leg1Report.TimeToMaturity > (double)leg2Report.TimeToMaturity ? (double)leg1Report.TimeToMaturity : (double)leg2Report.TimeToMaturity;
			}
			else
			{
				TimeToMaturity = "N/A";
			}

			if (leg1Report.ExpectedMaturity is Date && leg2Report.ExpectedMaturity is Date)
			{
				ExpectedMaturity = (Date)leg1Report.ExpectedMaturity > (Date)leg2Report.ExpectedMaturity ? (Date)leg1Report.ExpectedMaturity : (Date)leg2Report.ExpectedMaturity;
			}
			else
			{
				ExpectedMaturity = "N/A";
			}

			if (leg1Report.TimeToExpectedMaturity is double && leg2Report.TimeToExpectedMaturity is double)
			{
				TimeToExpectedMaturity = (double)leg1Report.TimeToExpectedMaturity > (double)leg2Report.TimeToExpectedMaturity ? (double)leg1Report.TimeToExpectedMaturity : (double)leg2Report.TimeToExpectedMaturity;
			}
			else
			{
				TimeToExpectedMaturity = "N/A";
			}

			if (leg1Report.EarlyRedemptionProbability is double && leg2Report.EarlyRedemptionProbability is double)
			{
				EarlyRedemptionProbability = (double)leg1Report.EarlyRedemptionProbability > (double)leg2Report.EarlyRedemptionProbability ? (double)leg1Report.EarlyRedemptionProbability : (double)leg2Report.EarlyRedemptionProbability;
			}
			else
			{
				EarlyRedemptionProbability = "N/A";
			}
		}

		public TotalPV[] UnderlyingTotals { get; set; }
		public TotalPV[] ExoticTotals { get; set; }

		public CashFlowReport[] UnderlyingLeg1CashFlows { get; set; }
		public CashFlowReport[] UnderlyingLeg2CashFlows { get; set; }

		public CashFlowReport[] ExoticLeg1CashFlows { get; set; }
		public CashFlowReport[] ExoticLeg2CashFlows { get; set; }

		/// <summary>
		/// Neither constructor sets these.
		/// </summary>
		public PDEBoundary[] PDEBoundaries { get; set; }
		public MCBoundary[] MCBoundaries { get; set; }
	}
}
