/*
 * Holds a trade's pricing results and lists a leg's future cash flows with their present values.
 * The object-typed fields can hold either a value or a text such as "N/A".
 */
using System.Collections.Generic;
using TalriTia.Market;

namespace TalriTia.Trades
{
	public class PricingReport
	{
		public Date PricingDate { get; set; }
		public Date SettlementDate { get; set; }

		public object PV { get; set; }
		public string Currency { get; set; }

		public object Maturity { get; set; }
		public object TimeToMaturity { get; set; }

		public object ExpectedMaturity { get; set; }
		public object TimeToExpectedMaturity { get; set; }

		public object EarlyRedemptionProbability { get; set; }

		/// <summary>
		/// Keeps only cash flows paid strictly after pricingDate. With fromAll, pvs must match
		/// every cash flow and past ones are dropped along with their values; otherwise pvs must
		/// match the future flows in order. Example: 5 flows with 2 already paid need 5 pvs or 3.
		/// </summary>
		public CashFlowReport[] ReportFutureCashFlows(Date pricingDate, Leg leg, object[] pvs, bool fromAll)
		{
			CashFlow[] cashflows = leg.CashFlows();

			List<CashFlowReport> futureCashFlows = new List<CashFlowReport>();

			if (fromAll)
			{
				int N = cashflows.Length;

				if (pvs.Length != N)
				{
					throw new System.Exception("Mismatch in total number of cash-flows");
				}

				for (int i = 0; i < N; i++)
				{
					Date payDate = cashflows[i].Pay;

					if (payDate > pricingDate)
					{
						futureCashFlows.Add(new CashFlowReport {Pay = payDate, PV = pvs[i]});
					}
				}
			}
			else
			{
				for (int i = 0; i < cashflows.Length; i++)
				{
					Date payDate = cashflows[i].Pay;

					if (payDate > pricingDate)
					{
						futureCashFlows.Add(new CashFlowReport {Pay = payDate});
					}
				}

				int M = futureCashFlows.Count;

				if (pvs.Length != M)
				{
					throw new System.Exception("Mismatch in number of future cash-flows");
				}

				for (int i = 0; i < M; i++)
				{
					futureCashFlows[i].PV = pvs[i];
				}
			}

			return futureCashFlows.ToArray();
		}
	}
}
